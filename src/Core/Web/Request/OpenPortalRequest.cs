using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class OpenPortalRequest : IRequestData {
        public int Port { get; set; }
        public ulong InitiatorId { get; set; }
        public bool ShareBufferBool { get; set; }
        public bool ShareAudioBool { get; set; }
        public ulong PublicId { get; set; }
        /// <summary>
        /// MTU as ushort caps the value at 65535.
        /// </summary>
        public ushort CurrentMTU { get; set; }
        public double CurrentDelay { get; set; }
        public bool ProxyMode { get; set; }
        public bool FixMTU { get; set; }
        public ushort FixMTUValue { get; set; }
        public uint Sequence { get; set; }
    }
}
