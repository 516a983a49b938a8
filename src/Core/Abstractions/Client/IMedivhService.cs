/*
 * Declares the link to the receiver of incoming Snitch packets. It is started in client mode,
 * reports whether it is connected and in work, and forwards portal opening, sequence numbers,
 * desktop counts, file sends and session statistics.
 */
using Snitch.Api.LVUC.Model.Request;
using Snitch.Core.Web.Request;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Связной с Получателем входящих пакетов Снарка
    /// </summary>
    public interface IMedivhService
    {
        /// <summary>
        /// This pairs with IMagicService.MedivhService, so the two services can reference each
        /// other. Both sides are settable after construction.
        /// </summary>
        IMagicService MagicService { get; set; }
        bool IsConnected { get; }
        bool InWork { get; }
        /// <summary>
        /// Публичный идентификатор клиента
        /// </summary>
        ulong PublicId { get; }
        string AppVersion { get; set; }

        Task StartInClientMode();
        Task<bool> ConnectMe();
        Task SendStartSendFile(List<string> list);
        Task OpenPortal(OpenPortalRequest data);
        Task SendActualSequence(uint value);
        Task SendDesktopCount(short count);
        Task ISleep(bool silent=false);
        Task SendSessionStat(RdpSessionStatRequestModel rdpSessionStatRequestModel, string tempDir, string LogsZipPath);

        void Dispose();
    }
}
