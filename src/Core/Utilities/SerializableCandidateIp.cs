namespace Snitch.Core.Utilities
{
    /// <summary>
    /// CandidateIp as it goes in a request: the endpoint as an "address:port" string.
    /// </summary>
    [Serializable]
    public class SerializableCandidateIp
    {
        public string EndPoint { get; set; }
        public CandidateType Type { get; set; }
        public double Delay { get; set; }
        public ushort MTU { get; set; }
    }
}
