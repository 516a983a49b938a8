using System.Net;

namespace Snitch.Core.Utilities
{
    /// <summary>
    /// A route to a peer that passed the tests: where it goes, how it was found, its round trip
    /// in ms and the largest packet it carries.
    /// </summary>
    public class CandidateIp
    {
        public IPEndPoint EndPoint { get; set; }
        public CandidateType Type { get; set; }
        public double Delay { get; set; }
        public ushort MTU { get; set; }
    }
}
