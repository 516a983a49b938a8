using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class AskAcceptConnectionResponse : IResponseData {
        public bool Answer { get; set; }
    }
}
