using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class ViaMtuTestResponse : IResponseData {
        public UInt16 MTU { get; set; }
    }
}
