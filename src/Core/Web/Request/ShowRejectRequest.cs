using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Reason is a short code here; ToId names the peer that should show the reject.
    /// </summary>
    [Serializable]
    public class ShowRejectRequest : IRequestData, IRejectInfo
    {
        public ulong ToId { get; set; }
        public short Reason { get; set; }
        public string Error { get; set; }
    }
}
