using Snitch.Core.Abstractions;
using Snitch.Core.Utilities;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class LVRDPConnectInfoRequest : IRequestData {
        public HandRequest ConnectInfo { get; set; }
        public SerializableCandidateIp Node { get; set; }
    }
}
