using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// BanReason and BanTime matter only when Ban is true.
    /// </summary>
    [Serializable]
    public class TurnClientResponse : IResponseData
    {
        public bool Online { get; set; }
        public bool Worker { get; set; }
        public bool Ban { get; set; }
        public short BanReason { get; set; }
        public TimeSpan BanTime { get; set; }

    }
}
