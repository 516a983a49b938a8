using Snitch.Api.Request.Classes;
using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Wraps a request model to be sent on the user's behalf.
    /// </summary>
    [Serializable]
    public class SendRequestRequest : IRequestData
    {
        public MobileRequestSendModel RequestModel { get; set; }
    }
}
