using System;
using Snitch.Core.Abstractions;
using Snitch.Core.Models;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class GetMessageRequest : IRequestData {
        public Message Message { get; set; }
    }
}
