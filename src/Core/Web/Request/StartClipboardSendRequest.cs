using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NClipboard;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class StartClipboardSendRequest : IRequestData {
        public ClipboardInfo TransactionInfo { get; set; }
    }
}
