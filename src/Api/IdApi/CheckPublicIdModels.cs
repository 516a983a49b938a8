using Snitch.Core.Abstractions.Api;

namespace Snitch.Api.IdApi
{
    /// <summary>
    /// Модель для проверки наличия PublicId
    /// </summary>
    /// <remarks>
    /// Метод сервера: CheckPublicId
    /// </remarks>
    public class CheckPublicIdRequestModel : IRequestModel
    {
        /// <summary>
        /// PublicId
        /// </summary>
        public ulong PublicID { get; set; }

    }

    /// <summary>
    /// Модель ответа для проверки наличия PublicId
    /// </summary>
    /// <remarks>
    /// Метод сервера: CheckPublicId
    /// </remarks>
    public class CheckPublicIdResponseModel : IResponseModel
    {
        /// <summary>
        /// Exists
        /// </summary>
        /// <remarks>
        /// Признак наличия PublicId
        /// </remarks>
        public bool Exists { get; set; }
    }
}
