using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class CatchClipboardPacketResponse : IResponseData {
        public bool Break { get; set; }
    }
}
