using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class CheckChunkResponse : IResponseData {
        public bool NeedMore { get; set; }
        public ushort[] ChunkIds { get; set; }
    }
}
