using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class AskStartShareResponse : IResponseData {
        public bool ConnectPermission { get; set; }
        /// <summary>
        /// The reject reason type comes from the Request namespace, not from Response.
        /// </summary>
        public Request.RejectReason RejectReason { get; set; }
        public int SessionId { get; set; }
    }
}
