using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Wraps the share parameters used to create a share session.
    /// </summary>
    [Serializable]
    public class CreateShareSessionRequest : IRequestData
    {
        public OpenDesktopShareRequest SessionInfo { get; set; }
    }
}
