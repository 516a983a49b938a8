using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CheckFilePacketsRequest : IRequestData {
        public Guid FileGuid { get; set; }
        public Guid TransactionGuid { get; set; }
        public bool EndTransaction { get; set; }
    }
}
