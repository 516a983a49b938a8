using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class StartLVRDPRequest : IRequestData {
        public int Port { get; set; }
        public string DownLoadDirectory { get; set; }
        public int SessionId { get; set; }
    }
}
