using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Utilities;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReOpenPortalRequest : IRequestData, IFullConnectInfo {
        public ulong PublicId { get; set; }
        public ulong TargetID { get; set; }
        public bool TurnHandShake { get; set; }
        public bool ProxyMode { get; set; }
        public string PortString { get; set; }
        public string LocalConnectString { get; set; }
        public string ConnectString { get; set; }
        public string TeredoString { get; set; }
        public string MyConnectString { get; set; }
        public SerializableCandidateIp AdditionalNode { get; set; }
        public int SessionId { get; set; }
    }
}
