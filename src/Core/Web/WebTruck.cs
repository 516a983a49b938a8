using System.Net;

namespace Snitch.Core.Web
{
    /// <summary>
    /// A serialized WebPacket on its way out: where it goes, how it is counted and who waits for
    /// the send result.
    /// </summary>
    public class WebTruck
    {
        public byte[] webPacketBytes { get; set; }
        public IPEndPoint EndPointTo { get; set; }
        /// <summary>
        /// True: the bytes are cleared only when the send fails (they are sent again on retry).
        /// </summary>
        public bool ClearAfterFail { get; set; }
        public RequestMarkEnum Mark { get; set; }
        public TaskCompletionSource<Result> SendStatus { get; set; }
        public bool Trafic { get; set; }

        public void Dispose()
        {
            if (webPacketBytes != null)
            {
                Array.Clear(webPacketBytes);
                webPacketBytes = null;
            }

            SendStatus = null;
        }
    }
}
