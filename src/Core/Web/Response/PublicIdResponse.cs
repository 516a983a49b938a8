using Snitch.Client;
using Snitch.Client.Options;
using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class PublicIdResponse : IResponseData {
        public int PublicId { get; set; }
        public ClientOptions ClientOptions { get; set; }
        public StatusDesk StatusDesk { get; set; }
    }
}
