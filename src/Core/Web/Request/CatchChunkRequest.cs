using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Video;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CatchChunkRequest : IRequestData {
        public FramePacket FramePacket { get; set; }
    }
}
