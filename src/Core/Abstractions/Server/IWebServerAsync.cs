namespace Snitch.Core.Abstractions.Server
{
    /// <summary>
    /// Вебсервер на работе с запросами "Кадр 3000 пикселей на 2000 пикселей"
    /// </summary>
    public interface IWebServerAsync
    {
        /// <summary>
        /// Статус сервера
        /// </summary>
        /// <returns> истина, если сервер запущен</returns>        
        bool IsStarted { get; }

        /// <summary>
        /// Серверный порт для клиентов
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Запуск сервера
        /// </summary>        
        void Start();              
    }
}
