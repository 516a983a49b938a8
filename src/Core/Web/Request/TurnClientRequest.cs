using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class TurnClientRequest : IRequestData {
        public ulong InitiatorID { get; set; }
        public ulong ToID { get; set; }

        public bool ShareBufferBool { get; set; }

        public bool ShareAudioBool { get; set; }
        public bool AuthBool { get; set; }
        public string Json { get; set; }
        public Guid GuidSession { get; set; }
        public bool Console { get; set; }
    }
}
