using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Input;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendKeyboardEventRequest : IRequestData {
        public KeyboardEvent Event { get; set; }
        public uint Sequence { get; set; }
    }
}
