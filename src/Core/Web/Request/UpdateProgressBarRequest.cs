using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class UpdateProgressBarRequest : IRequestData {
        public string Filename { get; set; }
        public Guid GuidSession { get; set; }
        public int Percent { get; set; }
        public Guid TransactionGuid { get; set; }
    }
}
