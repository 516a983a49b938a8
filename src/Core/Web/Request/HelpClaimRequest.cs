using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class HelpClaimRequest : IRequestData {
    }
}
