using System;
using Snitch.Client;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendClientInfoRequest : IRequestData {
        public ClientInfo ClientInfo { get; set; }
        public bool WorkerOnline { get; set; }

    }
}
