using Snitch.Core.Abstractions;
using Snitch.Core.Web.Request;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class StartDesktopShareResponse : IResponseData {
        public SendConnectStringRequest request { get; set; }
    }
}
