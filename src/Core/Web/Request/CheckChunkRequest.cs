using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CheckChunkRequest : IRequestData {
        public uint Sequence { get; set; }
        /// <summary>
        /// A byte field, so one check covers at most 255 chunks.
        /// </summary>
        public byte Length { get; set; }
    }
}
