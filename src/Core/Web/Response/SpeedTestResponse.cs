using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class SpeedTestResponse : IResponseData {
        public byte[] data { get; set; }
    }
}
