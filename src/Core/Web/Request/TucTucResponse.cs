using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Reports client and worker liveness separately; both can be false.
    /// </summary>
    [Serializable]
    public class TucTucResponse : IResponseData
    {
        public bool WorkerOnline { get; set; }
        public bool ClientOnline { get; set; }
    }
}
