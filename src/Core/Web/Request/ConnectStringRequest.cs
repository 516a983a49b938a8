using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ConnectStringRequest : IRequestData {
        public RdpSessionInfo SessionInfo { get; set; }
    }

    [Serializable]
    public class RdpSessionInfo : IConnectInfo, IRejectInfo {
        public Guid GuidSession { get; set; }

        public ulong ToId { get; set; }

        public string MyConnectString { get; set; }

        public string ConnectString { get; set; }

        public string LocalConnectString { get; set; }

        public string TeredoString { get; set; }

        public string PortString { get; set; }

        public bool ConnectPermission { get; set; }

        public bool ShareBufferBool { get; set; }

        public short Reason { get; set; }

        public string Error { get; set; }
    }
}
