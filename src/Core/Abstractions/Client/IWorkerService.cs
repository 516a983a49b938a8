using System.Collections.Generic;
using Snitch.Core.Abstractions.Interface;
using Snitch.Core.Utilities;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Рабочий сервис клиента
    /// </summary>
    public interface IWorkerService : IMessageSender
    {
        bool IsConnected { get; }

        Task StartInClientMode();
        Task<bool> ConnectMe();

        /// <summary>
        /// Отправка команды Увеличить внимание
        /// </summary>       
        Task SendIncreasedAttentionWorkerHS();

        /// <summary>
        /// Отправить информацию о статусе и опциях рабочего стола
        /// </summary>
        Task SendUpdateClientOptions();

        /// <summary>
        /// Исполнить запрос и получить ответ (от Рабочего клиента к Рабочему серверу, и получить ответ)
        /// </summary>
        /// <returns>Ответный Truck</returns>
        Task<WebResponse> SendToWorkerHS(byte[] requestData, ushort requestType);

        /// <summary>
        /// Исполнить команду юзера
        /// </summary>        
        Task SendCommand(SendCommandRequest data);

        /// <summary>
        /// Отправка обращения в техническую поддержку
        /// </summary>        
        Task<OkResponse> SendTechnicalSupportRequest(string request, List<string> files);
        /// <summary>
        /// Awaitable and returns bool, while the worker-side CollectBugReportInfo is synchronous.
        /// </summary>
        Task<bool> SendCollectBugReportInfo(CollectBugReportInfoRequest RequestData);

        /// <summary>
        /// Отправляет команду "Принудительное обновление продукта"
        /// </summary>        
        Task SendForceUpdate();

        /// <summary>
        /// Отправляет команду "Запуск RDP порта для слушанья"
        /// </summary>        
        Task<bool> SendPrepareLVRDP(int ControlPortalServerPort);
        
        Task StopRdpTurnSession();
        Task SendStopRdpSession(Guid guidSession);
        /// <summary>
        /// Returns OkResponse rather than bool like the neighbouring commands.
        /// </summary>
        Task<OkResponse> TurnWLDesktop(TurnWLDesktopRequest data);
        
        /// <summary>
        /// Takes the same parameters and returns the same type as
        /// IMainService.StartShareRDPsession.
        /// </summary>
        Task<SendConnectStringRequest> WStartShareRDPsession(OpenDesktopShareRequest data,SpecialConnectInfo info);

        /// <summary>
        /// Отправляет команду "Подготовка Teredo"
        /// </summary>        
        Task<bool> SendPrepareTeredo();
        Task<bool> SendEnableTeredo();
        Task<bool> SendDisableTeredo();

        /// <summary>
        /// Takes the file list together with a GiveMeFileRequest.
        /// </summary>
        Task StartSendFile(List<string> list, GiveMeFileRequest data);
        /// <summary>
        /// Each returns bool, so the caller learns whether the worker carried out the step.
        /// </summary>
        Task<bool> RestartMeToAdmin();
        Task<bool> RemoveReadOnly();
        Task SendDelAdmin();
        Task<bool> GetUacStatus();
    }
}
