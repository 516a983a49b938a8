using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class TimeTestResponse : IResponseData {
        public DateTime SendedTime { get; set; }
    }
}
