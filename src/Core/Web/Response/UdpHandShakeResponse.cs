using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class UdpHandShakeResponse : IResponseData {
        public string ToEndPoint { get; set; }
    }
}
