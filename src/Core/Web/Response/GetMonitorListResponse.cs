using Snitch.Client;
using Snitch.Core.Abstractions;
using System;
using System.Collections.Generic;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class GetMonitorListResponse : IResponseData {
        public List<MonitorInfo> MonitorList { get; set; }
    }
}
