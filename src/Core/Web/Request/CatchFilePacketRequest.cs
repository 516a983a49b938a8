using System;
using Snitch.Core.Abstractions;
using Snitch.Core.NFile;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CatchFilePacketRequest : IRequestData {
        public FilePack WebRequest { get; set; }
        public Guid TransactionGuid { get; set; }
    }
}
