using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Video;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReSendFrameRequest : IRequestData {
        public FramePacket FramePacket { get; set; }
    }
}
