using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NClipboard;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class CheckClipboardPacketsResponse : IResponseData {
        public ClipboardPackInfo[] ClipboardPacks { get; set; }
        public bool Break { get; set; }
    }
}
