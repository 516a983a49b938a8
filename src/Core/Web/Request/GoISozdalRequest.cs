using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class GoISozdalRequest : IRequestData {
        public string ConnecitonInfo { get; set; }
    }
}
