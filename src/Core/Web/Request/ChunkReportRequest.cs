using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ChunkReportRequest : IRequestData {
        public uint Sequence { get; set; }
        /// <summary>
        /// Chunk ids are ushort, so a frame cannot number more than 65536 chunks.
        /// </summary>
        public ushort[] ChunkIds { get; set; }
    }
}
