using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NFile;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class StartFileSendRequest : IRequestData {
        public TransactionInfo TransactionInfo { get; set; }
    }
}
