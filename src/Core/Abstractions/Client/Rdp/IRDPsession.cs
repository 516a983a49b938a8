/*
 * Declares a client-side session in WorkerLVClient mode. It carries a global session id and links
 * the main service and a client portal. It passes viewer, chat, message and progress bar events to
 * the user, and Stop ends it.
 */
using System.Net.NetworkInformation;
using Snitch.Core.Utilities;

namespace Snitch.Core.Abstractions.Client.Rdp
{
    /// <summary>
    /// Интерфейс Подключения в режиме WorkerLVClient
    /// </summary>
    public interface IRDPsession
    {
        /// <summary>
        /// Глобальный идентификатор сессии
        /// </summary>
        public Guid GuidSession { get; }

        /// <summary>
        /// Главный сервис
        /// </summary>
        public IMainService MainService { get; }

        public IClientPortalService PortalService { get; set; }
        /// <summary>
        /// The setter is public, so code outside the session can mark the portal as open or closed.
        /// </summary>
        public bool PortalOpen { get; set; }

        Task NewViewer(ulong iD, string name);
        Task OpenChat(bool ShareMode);
        Task NewMessage(Models.Message message, bool shareMode);
        Task PrepareProgressBar(Guid transactionGuid);
        Task UpdateProgressBar(Guid transactionGuid, string filename, int percent);
        Task CloseProgressBar(Guid transactionGuid);
        /// <summary>
        /// fromWorker defaults to false and marks a stop requested from the worker side.
        /// </summary>
        Task Stop(bool fromWorker=false);
    }
}
