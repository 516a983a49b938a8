using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class ReSendResponse : IResponseData {
        public WebResponse Answer { get; set; }
    }
}
