using System;
using System.Net.Sockets;

namespace Snitch.Core.Abstractions.Server
{
    /// <summary>
    /// Опции сервера
    /// </summary>
    public interface IWebServerOptions
    {
        /// <summary>
        /// Размер буфера чтения/записи
        /// </summary>
        int BufferSize { get; set; }

        /// <summary>
        /// Потоки операций
        /// </summary>
        int opsToPreAlloc { get; set; }
        /// <summary>
        /// Порт основного сервера
        /// </summary>
        int ServerPort { get; set; }

        /// <summary>
        /// Таймаут входящего сообщения
        /// </summary>
        TimeSpan PingTimeout { get; set; }

        /// <summary>
        /// Директория для загрузки
        /// </summary>
        string DownloadDirectory { get; set; }       

        /// <summary>
        /// Тип протокола
        /// </summary>
        ProtocolType ProtocolType { get; set; }

        /// <summary>
        /// Тип сокета
        /// </summary>
        SocketType SocketType { get; set; }

        /// <summary>
        /// Скком одновременных сокетных соединений возможно
        /// </summary>
        int MaxSimultaneousConnections { get; set; }

        /// <summary>
        /// Размер буфера обмена
        /// </summary>
        int ReceiveBufferSize { get; set; }
    }
}
