using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CloseProgressBarRequest : IRequestData {
        public Guid GuidSession { get; set; }
        public Guid TransactionGuid { get; set; }
    }
}
