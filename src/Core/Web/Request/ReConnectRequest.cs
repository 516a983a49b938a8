using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReConnectRequest : IRequestData {
        public ulong PublicID { get; set; }
        public string PortString { get; set; }
    }
}
