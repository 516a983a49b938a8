using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Speed test payload; TestGuid ties replies to one test run, SubjectGuid to its subject.
    /// </summary>
    [Serializable]
    public class UdpSpeedTestRequest : IRequestData
    {
        public byte[] data { get; set; }
        public Guid SubjectGuid { get; set; }
        public Guid TestGuid { get; set; }
    }
}
