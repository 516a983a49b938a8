using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class JumpHandRequest : IRequestData {
        public ulong TargetID { get; set; }
        public string PortString { get; set; }
    }
}
