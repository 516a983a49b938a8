using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ResponseRequest : IRequestData {
        public WebResponse Response { get; set; }
    }
}
