using Snitch.Api.User.Models;
using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Response {
    [Serializable]
    public class GetPersonResponse: IResponseData {
        public AuthenticateResponse MobilePersonModel { get; set; }
    }
}
