using System.Net.Sockets;

namespace Snitch.Server.MetaData
{
    /// <summary>
    /// Per-client session that adds these ids and the socket to the idle-timeout base.
    /// </summary>
    public class LVSession : IClientMetaData
    {
        public ulong PublicId { get; set; }
        public int WinSessionID { get; set; }
        public Socket ClientSocket { get; set; }
    }
}
