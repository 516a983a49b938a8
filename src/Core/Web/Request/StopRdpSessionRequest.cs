using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// GuidSession identifies which RDP session to stop.
    /// </summary>
    [Serializable]
    public class StopRdpSessionRequest : IRequestData
    {
        public Guid GuidSession { get; set; }
    }
}
