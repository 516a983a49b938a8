using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class HeartBeatRequest : IRequestData {
        public ulong PublicId { get; set; }
    }
}
