using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class FinishUdpSpeedTestRequest : IRequestData {
        public byte[] data { get; set; }
    }
}
