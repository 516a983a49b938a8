using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class UdpHandShakeRequest : IRequestData {
        public ulong FromPublicId { get; set; }
        public ulong ToPublicId { get; set; }
        public string FromEndPoint { get; set; }
        public bool Set { get; set; }
    }
}
