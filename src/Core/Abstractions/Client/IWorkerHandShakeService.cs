/*
 * Declares the worker's handshake link to the main server. It starts in client mode, reports
 * finished sessions and cancelled turns, and resends raw request bytes of a given type.
 */
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;

namespace Snitch.Core.Abstractions.Client
{
    public interface IWorkerHandShakeService
    {
        bool IsConnected { get; }
        IWorkerMainService MainService { get; }

        Task StartInClientMode();
        Task SendFinishSession(Guid guidSession, ulong publicId);
        Task<OkResponse> SendCancelTurn(CancelTurnRequest data);

        Task<WebResponse> ReSend(byte[] requestData, ushort requestType);
    }
}
