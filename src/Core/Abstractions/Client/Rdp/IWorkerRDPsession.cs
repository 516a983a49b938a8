using Snitch.Core.Web.Request;
using Snitch.Server.MetaData;

namespace Snitch.Core.Abstractions.Client.Rdp {
    /// <summary>
    /// Интерфейс Подключения в режиме WorkerLVClient
    /// идентификаторы:
    /// IconnectResult |-> ConnectResult
    /// IDesktopShareResult |-> DesktopShareResult
    /// </summary>
    public interface IWorkerRDPsession {
        /// <summary>
        /// Глобальный идентификатор сессии
        /// </summary>
        public Guid GuidSession { get; }
        /// <summary>
        /// ID пустой записи в списке RDP сессий в КлиентСервере File1S
        /// </summary>
        int WinSessionID { get; set; }
        /// <summary>
        /// Read-only like GuidSession, and WinSessionID is the only settable identifier.
        /// </summary>
        public LVSession LVSession { get; }

        /// <summary>
        /// Главный сервис
        /// </summary>
        public IWorkerMainService MainService { get; }
        /// <summary>
        /// Рабочий Портал - передача экрана и команд
        /// </summary>
        public IServerPortalService PortalService { get; }
        /// <summary>
        /// Управляющий Портал - управление и обратная связь
        /// </summary>
        public IWorkerControlPortalService ControlPortalService { get; }

        /// <summary>
        /// A uint, so under unchecked C# arithmetic it wraps from 4294967295 to 0.
        /// IMedivhService.SendActualSequence takes the same uint type.
        /// </summary>
        uint FrameSequence { get; set; }
        /// <summary>
        /// Отправка "OpenPortal" со стороны Снарка
        /// </summary>
        Task OpenPortal();
        /// <summary>
        /// fromClient defaults to false.
        /// </summary>
        Task Stop(bool fromClient = false);
        Task OpenFolder(OpenFolderRequest requestData);
        Task ShowNewViewerConnected();
        Task NewMessage(Models.Message message);
        Task PrepareProgressBar(Guid transactionGuid);
        Task UpdateProgressBar(Guid transactionGuid, string filename, int percent);
        Task CloseProgressBar(Guid transactionGuid);
    }
}
