using Snitch.Core.Input;
using Snitch.Core.NClipboard;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Core.Web;
using Snitch.Core.Abstractions.Interface;
using Snitch.Core.Model.Connect;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Исполнитель входящих пакетов Снарка
    /// </summary>
    public interface IMagicService
    {
        /// <summary>
        /// Порт для исходящих команд
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Используемый экранский граббер
        /// </summary>
        IScreenCapturer Capturer { get; set; }

        /// <summary>
        /// Settable, and IMedivhService exposes a settable MagicService in return, so the two
        /// services can be linked to each other after both are created.
        /// </summary>
        IMedivhService MedivhService { get; set; }

        /// <summary>
        /// Takes the same ConfigTraficRequest as ManageConfigTraficRequest, but gives the sender no
        /// WebResponse.
        /// </summary>
        Task ConfigTrafic(ConfigTraficRequest data);
        /// <summary>
        /// Takes no argument, so this call does not choose the monitor. ManageChangeMonitorRequest
        /// is the form that carries a request.
        /// </summary>
        Task ChangeMonitor();
        Task UpdatePortalParameters(UpdatePortalParametersRequest data);
        /// <summary>
        /// StartShare is awaited, while StopShare is synchronous, so a share can be stopped from
        /// code that cannot await.
        /// </summary>
        Task StartShare(OpenPortalRequest data);
        void StopShare();
        /// <summary>
        /// Takes a single KeyboardEvent synchronously. ProcessingKeyboardEvent takes the whole
        /// SendKeyboardEventRequest and is awaited.
        /// </summary>
        void KeyboardEvent(KeyboardEvent @event);
        /// <summary>
        /// Первичная обработка сообщения о буфере от Портал в станции Поддержки
        /// </summary>
        /// <param name="transactionInfo">Информация о буфере</param>
        Task StartClipboardGet(ClipboardInfo transactionInfo);
        /// <summary>
        /// От Медива асинхронный ответ о готовности поймать пакет буфера
        /// </summary>
        /// <param name="transactionGuid">Идентификатор транзакции буфера</param>
        Task<bool> CheckGuidClipboard(Guid transactionGuid);
        /// <summary>
        /// От Медива асинхронный ответ о готовности со списком готовых пакетов (ClipboardPackInfo)
        /// </summary>
        /// <param name="bagGuid">Идентификатор транзакции буфера</param>
        /// <param name="endTransaction">Признак, что вся транзакция закончена и даже, если пакетов 
        /// нет, то транзакция окончательно окончена</param>
        Task<ClipboardPackInfo[]> CheckClipboardPackets(Guid bagGuid, bool endTransaction);
        /// <summary>
        /// ProcessingKeyboardEvent and ProcessingMouseEvent take the same request types as
        /// ManageSendKeyboardEventRequest and ManageSendMouseEventRequest, but they return no
        /// WebResponse.
        /// </summary>
        Task ProcessingKeyboardEvent(SendKeyboardEventRequest data);
        Task ProcessingMouseEvent(SendMouseEventRequest data);
        /// <summary>
        /// Отправка пакетов буфера обмена
        /// </summary>
        /// <param name="id"> Идентификатор сессии Медива</param>
        /// <param name="clipboardBags"> Список пакетов буфера обмена</param>
        Task SendBuffer(ulong id, List<ClipboardBag> clipboardBags);
        /// <summary>
        /// Исполнитель пакета "ConfigTrafic"
        /// </summary>
        Task<WebResponse> ManageConfigTraficRequest(ConfigTraficRequest configTraficRequest);
        /// <summary>
        /// Исполнитель пакета "FrameFinished"
        /// Завершающий пакет серии кусков (firstFrameChunk .. lastFrameChunk +1)
        /// запрашивает последующие куски, если они не получены
        /// </summary>
        Task<WebResponse> ManageFrameFinishedRequest(FrameFinishedRequest frameFinishedRequest);
        /// <summary>
        /// Исполнитель пакета "ChunkReport"
        /// </summary>
        Task<WebResponse> ManageChunkReportRequest(ChunkReportRequest manageChunkReportRequest);
        /// <summary>
        /// Исполнитель пакета "StartClipboardSend"
        /// </summary>
        Task<WebResponse> ManageStartClipboardSendRequest(StartClipboardSendRequest startClipboardSendRequest);
        /// <summary>
        /// Исполнитель пакета "CheckClipboardPackets"
        /// </summary>
        Task<WebResponse> ManageCheckClipboardPacketsRequest(CheckClipboardPacketsRequest checkClipboardPacketsRequest);
        /// <summary>
        /// Исполнитель пакета "CatchClipboardPack"
        /// </summary>
        Task<WebResponse> ManageCatchClipboardPacketRequest(CatchClipboardPacketRequest catchClipboardPacketRequest);
        /// <summary>
        /// Исполнитель пакета "SendMouseMove"
        /// </summary>
        Task<WebResponse> ManageSendMouseEventRequest(SendMouseEventRequest sendMouseEventRequest);
        /// <summary>
        /// Исполнитель пакета "SendKeyboardEvent"
        /// </summary>
        Task<WebResponse> ManageSendKeyboardEventRequest(SendKeyboardEventRequest sendKeyboardEventRequest);
        /// <summary>
        /// Исполнитель пакета "GiveMeScreenshot"
        /// </summary>
        Task<WebResponse> ManageGiveMeScreenshotRequest(GiveMeScreenshotRequest giveMeScreenshotRequest);
        /// <summary>
        /// Исполнитель пакета "ChangeMonitor"
        /// </summary>
        Task<WebResponse> ManageChangeMonitorRequest(ChangeMonitorRequest changeMonitorRequest);
        /// <summary>
        /// Исполнитель пакета "ChangeDesktop"
        /// </summary>
        Task<WebResponse> ManageChangeDesktopRequest(ChangeDesktopRequest ChangeDesktopRequest);
        /// <summary>
        /// Исполнитель пакета "GetMonitorList"
        /// </summary>
        Task<WebResponse> ManageGetMonitorListRequest();
        /// <summary>
        /// Исполнитель пакета "SetDesktopSharedRect"
        /// </summary>
        Task<WebResponse> ManageSetDesktopSharedRectRequest(SetDesktopSharedRectRequest setDesktopSharedRectRequest);

        /// <summary>        
        /// Пакет от Медива WLMagick
        /// о готовности Вортекса с параметрами к приему запроса о сессии радости
        /// Исполнитель пакета "ToSendSessionStat"
        /// </summary>
        Task<WebResponse> ManageToSendSessionStatRequest(ToSendSessionStatRequest toSendSessionStatRequest);

    }
}
