using Snitch.Api.User.Models;
using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Wraps the person model to be synchronized.
    /// </summary>
    [Serializable]
    public class SyncPersonRequest : IRequestData
    {
        public MobilePersonModel MobilePersonModel { get; set; }
    }
}
