using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Asks the receiver to accept a connection started by the peer InitiatorID.
    /// </summary>
    [Serializable]
    public class AskAcceptConnectionRequest : IRequestData
    {
        public ulong InitiatorID { get; set; }
    }
}
