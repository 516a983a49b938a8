using System.Runtime.Serialization;

namespace Snitch.Core.Web
{
    /// <summary>
    /// One request on the wire: its type code, its id and its payload. The packing flags stay on
    /// this side and are not sent.
    /// </summary>
    [Serializable]
    public class WebRequest
    {
        public ushort Type { get; set; }
        public Guid RequestId { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// True: the server's Options.DefaultSinglePacketMode decides; false: SinglePacket does.
        /// </summary>
        [IgnoreDataMember]
        public bool DefaultSinglePacketMode { get; set; } = true;
        [IgnoreDataMember]
        public bool SinglePacket { get; set; }
        /// <summary>
        /// Goes through the traffic pacing queue when the server's TraficControl is on.
        /// </summary>
        [IgnoreDataMember]
        public bool Trafic { get; set; }
    }
}
