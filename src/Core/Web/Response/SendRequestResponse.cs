using Snitch.Api.Request.Classes;
using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class SendRequestResponse : IResponseData {
        /// <summary>
        /// The setter is internal, so code outside this assembly can only read the flag.
        /// </summary>
        public bool Sended { get; internal set; }
        
        public RequestResponseModel Response { get; set; }
    }
}
