using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class AskAcceptСonnectionResponse : IResponseData {
        public bool Answer { get; set; }
    }
}
