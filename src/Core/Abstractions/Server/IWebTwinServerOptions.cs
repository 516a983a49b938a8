using System;

namespace Snitch.Core.Abstractions.Server
{
    /// <summary>
    /// Опции сервера
    /// </summary>
    public interface IWebTwinServerOptions
    {
        /// <summary>
        /// Размер буфера чтения/записи
        /// </summary>        
        public int BufferSize { get; set; }

        /// <summary>
        /// Серверный TCP порт для клиентов
        /// </summary>
        public int TcpPort { get; set; }

        /// <summary>
        /// Серверный UDP порт для клиентов
        /// </summary>
        public int UdpPort { get; set; }

        /// <summary>
        /// Таймаут входящего сообщения
        /// </summary>
        public TimeSpan PingTimeout { get; set; }

        /// <summary>
        /// Директория для загрузки
        /// </summary>
        public string DownloadDirectory { get; set; }        
    }
}
