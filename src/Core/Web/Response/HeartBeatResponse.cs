using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class HeartBeatResponse : IResponseData {
        public bool NeedWhat { get; set; }
    }
}
