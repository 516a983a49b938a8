using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Single flag saying whether the client is online.
    /// </summary>
    [Serializable]
    public class CheckOnlineResponse : IResponseData
    {
        public bool ClientOnline { get; set; }
    }
}
