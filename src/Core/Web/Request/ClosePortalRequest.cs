using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ClosePortalRequest : IRequestData {
        /// <summary>
        /// False unless set, so closing the portal alone does not stop the session.
        /// </summary>
        public bool StopSession { get; set; } = false;
    }
}
