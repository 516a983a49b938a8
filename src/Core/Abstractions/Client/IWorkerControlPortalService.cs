/*
 * Declares the control portal that carries management and feedback. It runs in server mode, sends
 * requests to Medivh with or without awaiting a reply, opens and closes the portal, and pushes the
 * current delay, MTU and proxy mode.
 */
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;

namespace Snitch.Core.Abstractions.Client
{
    public interface IWorkerControlPortalService
    {
        bool IsConnected { get; }
        bool InWork { get; set; }
        int Port { get; }

        Task WorkingAsync();
        void StartInServerMode();

        Task<WebResponse> SendToMedivh(WebRequest webRequest);
        /// <summary>
        /// This overload takes raw request bytes plus a numeric request type, instead of a
        /// WebRequest.
        /// </summary>
        Task<WebResponse> SendToMedivh(byte[] requestData, ushort requestType);
        Task<Result> SendToMedivhNoResponse(WebRequest request);
        Task ManageDisconnectAsync();
        Task<bool> OpenPortal(OpenPortalRequest Request);
        /// <summary>
        /// The session is stopped as well unless false is passed.
        /// </summary>
        Task<OkResponse> ClosePortal(bool StopSession = true);
        Task SendUpdatePortalParameters(double currentDelay, ushort currentMtu, bool proxyMode);


        void Dispose();
    }
}
