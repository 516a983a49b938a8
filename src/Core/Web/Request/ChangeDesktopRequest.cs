using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class ChangeDesktopRequest : IRequestData {
        public bool toPrimal { get; set; }
        public short toNumber { get; set; }
    }
}
