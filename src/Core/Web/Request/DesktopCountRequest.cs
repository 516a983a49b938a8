using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class DesktopCountRequest : IRequestData {
        public short Count { get; set; }
    }
}
