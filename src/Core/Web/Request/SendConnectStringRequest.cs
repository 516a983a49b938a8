using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendConnectStringRequest : IRequestData {
        public bool Ok { get; set; }
        public short Reason { get; set; }
        public string Error { get; set; }

        public bool ShareBufferBool { get; set; }
        public bool ShareAudioBool { get; set; }
        public string ConnectString { get; set; }
        public string TeredoString { get; set; }
        public string LocalConnectString { get; set; }
        public string PortString { get; set; }
        public ulong ToID { get; set; }
        public ulong InitiatorID { get; set; }
        public Guid GuidSession { get; set; }
    }
}
