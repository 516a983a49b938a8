using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendThisFileRequest : IRequestData {
        public string[] FileList { get; set; }
        public ulong InitiatorID { get; set; }
        public ulong ToID { get; set; }
    }
}
