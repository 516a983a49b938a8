using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class FinishSessionRequest : IRequestData {
        public Guid GuidSession { get; set; }
        public ulong PublicId { get; set; }
    }
}
