using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Input;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ReSendEventRequest : IRequestData {
        public IKeyEvent Event { get; set; }
    }
}
