using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class HandRequest : IRequestData, IFullConnectInfo {
        public bool First { get; set; }
        public ulong TargetID { get; set; }
        public bool ProxyMode { get; set; }
        public string PortString { get; set; }
        public string LocalConnectString { get; set; }
        public string ConnectString { get; set; }
        public string TeredoString { get; set; }
        public string MyConnectString { get; set; }
    }
}
