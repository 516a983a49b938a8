using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class SendClientInfoResponse : IResponseData {
        public int ConnectedClients { get; set; }
    }
}
