using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// WinSessionID picks the Windows session; ToId names the peer the share is for.
    /// </summary>
    [Serializable]
    public class WStartShareRDPsessionRequest : IRequestData
    {
        public OpenDesktopShareRequest data { get; set; }
        public SpecialConnectInfo Info { get; set; }
        public ulong ToId { get; set; }
        public int WinSessionID { get; set; }
    }
}
