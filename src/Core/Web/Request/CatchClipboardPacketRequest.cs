using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NClipboard;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CatchClipboardPacketRequest : IRequestData {
        public ClipboardPack Pack { get; set; }
        public Guid TransactionGuid { get; set; }
    }
}
