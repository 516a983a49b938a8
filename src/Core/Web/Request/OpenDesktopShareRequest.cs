using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class OpenDesktopShareRequest : IRequestData {
        public ulong InitiatorID { get; set; }
        public string ConnectPass { get; set; }
        public bool ShareBufferBool { get; set; }
        public bool ShareAudioBool { get; set; }
        public bool AuthBool { get; set; }
        public string AuthLogin { get; set; }
        public string AuthPass { get; set; }
        public string Json { get; set; }
        public Guid GuidSession { get; set; }

        public bool Console { get; set; }
    }
}
