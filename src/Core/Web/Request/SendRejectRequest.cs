using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Reason here is free text, unlike the short code in ShowRejectRequest.
    /// </summary>
    [Serializable]
    public class SendRejectRequest : IRequestData
    {
        public string Reason { get; set; }
        public string Error { get; set; }
    }
}
