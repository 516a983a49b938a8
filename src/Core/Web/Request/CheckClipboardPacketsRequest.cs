using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CheckClipboardPacketsRequest : IRequestData {
        public Guid BagGuid { get; set; }
        public Guid TransactionGuid { get; set; }
        public bool EndTransaction { get; set; }
    }
}
