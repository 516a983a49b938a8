using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Wraps the RDP session description the receiver should look at.
    /// </summary>
    [Serializable]
    public class StartLookToPortalRequest : IRequestData
    {
        public RdpSessionInfo RdpSessionInfo { get; set; }
    }
}
