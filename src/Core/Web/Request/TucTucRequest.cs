using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class TucTucRequest : IRequestData {
        public ulong ToID { get; set; }
        public bool ShareBufferBool { get; set; }
        public bool ShareTextBufferBool { get; set; }
        public bool ShareAudioBool { get; set; }
    }
}
