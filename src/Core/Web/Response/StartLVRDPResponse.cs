using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class StartLVRDPResponse : IResponseData {
        public string L { get; set; }
        public string P { get; set; }
    }
}
