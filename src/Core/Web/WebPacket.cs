namespace Snitch.Core.Web
{
    /// <summary>
    /// One datagram: one request, or several batched by PacketLogister.
    /// </summary>
    [Serializable]
    public class WebPacket
    {
        public WebRequest[] Requests { get; set; }
    }
}
