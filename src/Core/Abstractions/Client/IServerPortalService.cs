/*
 * Declares the portal that carries a shared session's screen and commands. It exposes link state
 * such as MTU, delay and proxy mode, and holds the worker RDP session and connect info. It offers
 * handshake, reconnect, file transfer, clipboard, chunk and proxied request sends. RDPsession and
 * ConnectInfo are settable, so the code that creates the portal attaches them afterwards.
 */
using Snitch.Core.Abstractions.Client.Rdp;
using Snitch.Core.Model.Connect;
using Snitch.Core.Utilities;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;

namespace Snitch.Core.Abstractions.Client
{
    public interface IServerPortalService
    {
        /// <summary>
        /// FixMTUValue is the value passed on as FixMTUValue in the connect string that
        /// StartShareRDPsession returns.
        /// </summary>
        bool FixMTU { get; }
        ushort FixMTUValue { get; }
        ushort CurrentMTU { get; }
        double CurrentDelay { get; }
        bool ProxyMode { get; }
        bool IsConnected { get; }
        IWorkerRDPsession RDPsession { get; set; }
        int Port { get; }
        IFullConnectInfo ConnectInfo { get; set; }

        void SetLVRDPendPoint(int serverPort);
        CandidateIp GetCandidate();
        Task SendJumpHand(int port);
        Task SendHand();
        Task SendReConnect();
        Task SendWLConnectInfo(SendConnectStringRequest data);
        Task SendAndDeleteFile(List<string> list);
        Task StartSendFile(List<string> fileList);
        /// <summary>
        /// This overload sends a single object under a given file name, instead of a list of file
        /// paths.
        /// </summary>
        Task StartSendFile(object Object, string FileName);
        Task GiveMeFile(ulong publicId);
        Task SendStopSession(ulong publicId);
        void StopShare();
        Task<SendConnectStringRequest> GetPortalInfo();
        Task<WebResponse> SendClipboardRequest(WebRequest request);
        Task<WebResponse> SendChunkRequest(WebRequest request);
        Task<Result> SendRequestAsyncNoResponseProxy(WebRequest request, bool DontCheck = false);
        Task SendMessage(Core.Models.Message message, Guid GuidSession);
        /// <summary>
        /// Unlike the other send methods, this one takes a TimeSpan on each call. Both proxy sends
        /// skip their check only when DontCheck is passed as true.
        /// </summary>
        Task<WebResponse> SendRequestAsyncControlProxy(WebRequest request, TimeSpan timeSpan, bool DontCheck = false);
        void Dispose();
    }
}
