using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Input;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendMouseEventRequest : IRequestData {
        public uint Sequence { get; set; }
        public InvisibleHandEvent Event { get; set; }
    }
}
