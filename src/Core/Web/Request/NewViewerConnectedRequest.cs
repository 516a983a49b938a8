using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class NewViewerConnectedRequest : IRequestData {
        public ulong ID { get; set; }
        public string Name { get; set; }
        public Guid GuidSession { get; set; }
    }
}
