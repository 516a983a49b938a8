using Snitch.Api;
using Snitch.Client.Options;
using Snitch.Core.Web.Request;
using Snitch.Server.MetaData;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Главный сервис клиента
    /// </summary>
    public interface IWorkerMainService
    {
        /// <summary>
        /// Публичный идентификатор клиента
        /// </summary>
        ulong PublicId { get; }

        /// <summary>
        /// Состояние рабочего стола
        /// </summary>
        StatusDesk StatusDesk { get; set; }

        /// <summary>
        /// Опции клиента
        /// </summary>
        ClientOptions ClientOptions { get; set; }
       
        /// <summary>
        /// Внешний клиентский сервис
        /// </summary>
        IClientService ClientService { get; }

        /// <summary>
        /// Служба рукопожатия с Главным сервером
        /// </summary>
        IWorkerHandShakeService HandShakeService { get; }
        IApiController ApiController { get; }
        /// <summary>
        /// Read-only here, while IMainService exposes OsIsServer and WinSessionID with setters.
        /// </summary>
        bool OsIsServer { get; }
        int WinSessionID { get; }

        /// <summary>
        /// Инициализировать все подсистемы
        /// </summary>
        Task Initialize();

        /// <summary>
        /// Обновить клиентские опции
        /// </summary> 
        Task UpdateClientOptions();

        Task DelAdmin();

        /// <summary>
        /// Провести необходимые настройки перед стартой Teredo
        /// </summary>
        /// <returns>Истина если подготовка закончилась успешно</returns>
        Task<bool> PrepareTeredo();
        Task<bool> EnableTeredo();
        Task<bool> DisableTeredo();
        Task<bool> EnableUac();
        Task<bool> DiableUac();
        Task<bool> GetStatusUac();

        /// <summary>
        /// Synchronous and returns bool, unlike the async members around it, so it blocks the
        /// caller until done.
        /// </summary>
        bool CollectBugReportInfo(CollectBugReportInfoRequest data);
        Task SendMessage(MessageRequest data);
        Task SendThisFile(SendThisFileRequest data);
        Task<bool> StartLVRDP(int sessionId, string v);
        Task<bool> CheckExistsSession(Guid guidSession);
        Task FinishSession(Guid guidSession);
        Task StartConnectRDPsession(LVSession session, RdpSessionInfo sessionInfo);
        /// <summary>
        /// Takes the same first two arguments as IMainService.StartShareRDPsession, plus the target
        /// id, the LVSession and an int sessionId.
        /// </summary>
        Task<SendConnectStringRequest> StartShareRDPsession(OpenDesktopShareRequest data, SpecialConnectInfo info, ulong toId, LVSession session, int sessionId);
        Task AddRdpSession(int winSessionID, TurnClientRequest data);
        Task CancelTurn(Guid guidSession, ulong ToId);
        /// <summary>
        /// Overload that also passes the initiator id and an error text.
        /// </summary>
        Task CancelTurn(Guid guidSession, ulong ToId, ulong initiatorID, string error);
      
        /// <summary>
        /// Same shape as IMainService.StopRDPsession, with fromClient in place of fromWorker. Both
        /// flags default to false.
        /// </summary>
        Task StopRDPsession(Guid guidSession, bool fromClient = false,bool fromHS=false);
        Task StopRDPsession(ulong ID, bool fromClient = false);
        Task StopAllRDPsession();
        
    }
}
