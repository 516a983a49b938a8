using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReSendAnswerRequest : IRequestData {
        public Guid RequestId { get; set; }
        public WebResponse Answer { get; set; }
        public bool Ok { get; set; }
        public string error { get; set; }
    }
}
