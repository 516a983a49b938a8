using Snitch.Api.LVUC.Model.Request;
using Snitch.Api.LVUC.Model;
using Snitch.Client.Options;
using Snitch.Client;
using Snitch.Core.Utilities;
using Snitch.Core.Web.Request;
using Snitch.Server.MetaData;
using static System.Net.WebRequestMethods;
using Snitch.Core.Abstractions.Server;

namespace Snitch.Core.Abstractions.Client
{
    /// <summary>
    /// Главный сервис клиента
    /// </summary>
    public interface IMainService
    {
        string AppVersion { get; set; }
        /// <summary>
        /// DoArg receives its arguments as a parameter rather than reading this property, so the
        /// stored Args and the executed array can differ.
        /// </summary>
        string[] Args { get; set; }
        // Выполнить аргументы
        Task DoArg(string[] args);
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
        /// Сервис клиента
        /// </summary>
        IWorkerService WorkerService { get; }

        /// <summary>
        /// Служба рукопожатия с Главным сервером
        /// </summary>
        IHandShakeService HandShakeService { get; }
        bool OsIsServer { get; set; }
        /// <summary>
        /// Settable here, whereas IWorkerMainService exposes OsIsServer and WinSessionID as
        /// read-only.
        /// </summary>
        int WinSessionID { get; set; }

        SnitchEventHandler EventHandler { get; set; }
        /// <summary>
        /// Read-only, unlike AppVersion, so callers cannot mark the version as current themselves.
        /// </summary>
        bool ActualVersion { get; }

        /// <summary>
        /// Открыть главное окно
        /// </summary>
        Task ShowMainWindow();
        /// <summary>
        /// Закрыть главное окно
        /// </summary>
        Task CloseMainWindow();
        /// <summary>
        /// Инициализировать все подсистемы
        /// </summary>
        Task Initialize();
        /// <summary>
        /// Сгенерировать новый случайный пароль
        /// </summary>
        Task GenerateNewPass();

        /// <summary>
        /// Отправить новое состояние рабочего стола на сервер
        /// </summary> 
        Task UpdateStatusDesk(StatusDesk desk);

        /// <summary>
        /// Обновить клиентские опции
        /// </summary> 
        Task UpdateClientOptions(ClientOptions clientOptions);

        /// <summary>
        /// Отправить пакет "Ты где?" для Портала поддержки
        /// </summary>
        /// <param name="toConnectId">Id искомого Снарка на  центральном сервере</param> 
        Task SendTucTuc(ulong toConnectId);

        /// <summary>
        /// Провести обработку заявки (сменить состояние через "Duty")
        /// </summary>
        Task PrepareTurn(bool console = false);
        /// <summary>
        /// Overload for a turn with an appeal number and date passed as strings. EmployeeName is
        /// optional.
        /// </summary>
        Task PrepareTurn(string AppealNumber, string AppealDate, string EmployeeName = "");

        /// <summary>
        /// От Портала узнать что делать
        /// </summary>
        Task StartTurn(bool console, ulong toConnectId, string Json, bool Auth, Guid CurrentGuidSession = default);

        /// <summary>
        /// Запуск Портала 
        /// </summary>
        /// <returns> дополнительная информация для подключения к Портал RDP сессии
        /// bool Result,
        /// public int Port, 
        /// ushort FixMTUValue</returns>
        Task<SendConnectStringRequest> StartShareRDPsession(OpenDesktopShareRequest data,SpecialConnectInfo info);

        /// <summary>
        /// Synchronous and returns nothing, unlike StartShareRDPsession, so it gives the caller no
        /// connection details.
        /// </summary>
        void CreateShareSession(OpenDesktopShareRequest data);

        /// <summary>
        /// Запуск RDP порта для слушанья
        /// </summary>
        Task<bool> PrepareLVRDP(int port);

        /// <summary>
        /// Акция по уточнению кто в сети по ID искуемого (он должен быть в сети)
        /// </summary>
        Task<bool> CheckOnline(ulong Id);

        /// <summary>
        /// Начало подключения к станции Поддержки
        /// </summary>
        Task StartConnectRDPsession(RdpSessionInfo data,bool fromWorker=false);

        /// <summary>
        /// Обработка исполнения собственных команд
        /// </summary>
        Task ManageCommand(SendCommandRequest data);

        Task ShowNewViewerConnected(NewViewerConnectedRequest data);
        Task ShowNewMessage(MessageRequest data);
        Task OpenFolder(Core.Web.Request.OpenFolderRequest data);

        Task WhatFile(GiveMeFileRequest data);
        Task PrepareProgressBar(PrepareProgressBarRequest data);
        Task UpdateProgressBar(UpdateProgressBarRequest data);
        Task CloseProgressBar(CloseProgressBarRequest data);

        /// <summary>
        /// The session is named by its Guid, and CancelTurn also needs the ulong id of the other
        /// side.
        /// </summary>
        Task CancelTurn(Guid guidSession,ulong ToId);
        Task<bool> CheckExistsSession(Guid guidSession);
        Task FinishSession(Guid guidSession);
        /// <summary>
        /// Both flags default to false, so a plain call passes no origin for the stop.
        /// </summary>
        Task StopRDPsession(Guid guidSession, bool fromWorker = false, bool fromHS = false);
        /// <summary>
        /// Overload that names the session by a ulong id instead of the session Guid.
        /// </summary>
        Task StopRDPsession(ulong ID, bool fromWorker = false);
        Task StopAllRDPsession();
        Task SendBugReport(string Reporttext);
        /// <summary>
        /// Same signature as IMedivhService.SendSessionStat: the statistics model, a temporary
        /// directory and the path of a logs zip.
        /// </summary>
        Task SendSessionStat(RdpSessionStatRequestModel rdpSessionStatRequestModel, string tempDir, string LogsZipPath);

        Task CloseApp();
        /// <summary>
        /// Takes a list, so several files can be scheduled for deletion in one call.
        /// </summary>
        Task DelayDeleteFile(List<string> files);
    }
}
