using Snitch.Core.Abstractions.Api;
using System;

namespace Snitch.Api.IdApi
{
    /// <summary>
    /// Модель для постановки задачи на присвоение идентификатора устройству
    /// </summary>
    /// <remarks>
    /// Метод сервера: GetPublicId
    /// </remarks>
    public class PublicIdRequestModel : IRequestModel
    {
        /// <summary>
        /// Device Id
        /// </summary>
        /// <remarks>
        /// Строка, рассчитанная в клиенте по характеристикам
        /// устройства. Такая строка уникальна для конкретного
        /// устройства пользователя.
        /// </remarks>
        public string DeviceId { get; set; }
        /// <summary>
        /// GUID
        /// </summary>
        /// <remarks>
        /// Технический параметр Guid, генерируемый клиентом.
        /// </remarks>
        public Guid Guid { get; set; }
    }

    /// <summary>
    /// Модель ответа для постановки задачи на присвоение идентификатора устройству
    /// </summary>
    /// <remarks>
    /// Метод сервера: GetPublicId
    /// </remarks>
    public class PublicIdResponseModel : IResponseModel
    {
        /// <summary>
        /// PublicId
        /// </summary>
        public ulong PublicId { get; set; }
        /// <summary>
        /// GUID
        /// </summary>
        /// <remarks>
        /// Технический элемент из запроса. Возвращается для подтверждения
        /// соответствия ответа(сообщения) определенному запросу.
        /// </remarks>
        public Guid Guid { get; set; }
    }
}
