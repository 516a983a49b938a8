using System;

namespace Snitch.Core.Abstractions.Server
{
    /// <summary>
    /// Вебсервер на основе синглтона на работе с запросами типа "Привет Сервер дай UPD порт для передачи данных"
    /// </summary>
    public interface IWebTwinServerAsync : IDisposable
    {
        /// <summary>
        /// Статус сервера
        /// </summary>
        /// <returns> истина, если сервер запущен</returns>        
        public bool IsStarted { get; }

        /// <summary>
        /// Серверный TCP порт для клиентов
        /// </summary>
        public int TcpPort { get; }

        /// <summary>
        /// Серверный UDP порт для клиентов
        /// </summary>
        public int UdpPort { get; }
        /// <summary>
        /// Запуск сервера
        /// </summary>
        /// <param name="twin"> Искуственная рудимент - всегда true</param>       
        void Start(bool twin);
    }
}
