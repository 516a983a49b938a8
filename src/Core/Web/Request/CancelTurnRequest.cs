using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CancelTurnRequest : IRequestData {
        public Guid GuidSession { get; set; }
        public bool Manually { get; set; }
        public string Error { get; set; }
        public ulong ToId { get; set; }
    }
}
