using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class HandResponse : IResponseData {
        public bool First { get; set; }
        public Int16 DesktopsCount { get; set; }
    }
}
