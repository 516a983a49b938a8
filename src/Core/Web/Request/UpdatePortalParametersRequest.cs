using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class UpdatePortalParametersRequest : IRequestData {
        public double CurrentDelay { get; set; }
        public ushort CurrentMTU { get; set; }
        public bool ProxyMode { get; set; }
    }
}
