using System;
using System.Net;
using System.Collections.Generic;

namespace Snitch.Core.Abstractions.Server
{
    /// <summary>
    /// Опции сервера WebObtadexServer
    /// </summary>
    public interface IWebObtadexServerOptions
    {
        TimeSpan PingDelay { get; set; }
        /// <summary>
        /// PingTimeout also appears on IWebServerOptions and IWebTwinServerOptions, so one options
        /// class can serve several of these interfaces.
        /// </summary>
        TimeSpan PingTimeout { get; set; }
        /// <summary>
        /// SendTimeout and StandartReceiveTimeout are separate TimeSpans and are set independently.
        /// </summary>
        TimeSpan SendTimeout { get; set; }

        /// <summary>
        /// Стандартный Таймаут приема
        /// </summary>
        TimeSpan StandartReceiveTimeout { get; set; }

        /// <summary>
        /// EndPoint центрального сервера куда перенаправлять входящие от клиентсерверов запросы
        /// </summary>
        IPEndPoint CoreEndPointTo { get; set; }

        /// <summary>
        /// Скком одновременных сокетных соединений возможно
        /// </summary>
        int MaxSimultaneousConnections { get; set; }

        /// <summary>
        /// Порт основного сервера
        /// </summary>
        int ServerPort { get; set; }

        /// <summary>
        /// На каком порту по-порядку слушать серверу
        /// </summary>
        int ListenOrder { get; set; }

        /// <summary>
        /// Директория для загрузки
        /// </summary>
        string DownloadDirectory { get; set; }

        /// <summary>
        /// Количество объектов пула запущенных в реалтайме
        /// </summary>
        int MaxPooledObjects { get; set; }
        /// <summary>
        /// Потоки операций
        /// </summary>
        int opsToPreAlloc { get; set; }
        /// <summary>
        /// Потоки приема
        /// </summary>
        int ReceiveThreadNum { get; set; }

        /// <summary>
        /// Размер буфера чтения/записи
        /// </summary>
        int BufferSize { get; set; }

        /// <summary>
        /// Размер буфера обмена
        /// </summary>
        int ReceiveBufferSize { get; set; }

        /// <summary>
        /// Сервер по умолчанию создает "монстров" для одного пакета
        /// </summary>
        bool DefaultSinglePacketMode { get; set; }

        /// <summary>
        /// Режим регулирования трафика
        /// </summary>
        bool TraficControl { get; set; }

        /// <summary>
        /// Шакалистость - используется для отдельного режима качества картинки в плохом Интернете
        /// Отличается от обычного качества картинки (Шакалистость присутствует всегда,
        /// когда он работает с телефона и не имеет значения - включено ли регулирование трафика или нет
        /// при включенном регулировании трафика значения скачут по требованию системы регулирования трафика
        /// </summary>
        byte Shakal { get; set; }

        /// <summary>
        /// Список допустимых значний ТРАФИКА
        /// </summary>
        List<int> TraficLimitVariants { get; set; }
        /// <summary>
        /// Детализация логов
        /// </summary>
        bool QuantumLogs { get; set; }
    }
}
