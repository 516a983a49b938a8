using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReSendRequest : IRequestData {
        public ulong ToPublicId { get; set; }
        public byte[] Request { get; set; }
        /// <summary>
        /// Defaults to expecting an answer; set this to false explicitly for fire-and-forget
        /// resends.
        /// </summary>
        public bool NeedAnswer { get; set; } = true;
        public ushort RequestType { get; set; }
        public bool Assurance { get; set; }
        /// <summary>
        /// Starts at 1. As a byte it cannot exceed 255.
        /// </summary>
        public byte TryCount { get; set; } = 1;
    }
}
