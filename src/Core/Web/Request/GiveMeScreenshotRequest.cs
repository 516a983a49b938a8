using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class GiveMeScreenshotRequest : IRequestData {
        public ulong InitiatorID { get; set; }
    }
}
