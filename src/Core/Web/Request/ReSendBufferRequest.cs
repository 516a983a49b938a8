using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NClipboard;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReSendBufferRequest : IRequestData {
        public ClipboardBag[] ClipboardBag { get; set; }
        public bool Set { get; set; }
    }
}
