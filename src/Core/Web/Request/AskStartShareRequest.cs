using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// JustGetInfo and Ask are independent flags; Info carries the share parameters.
    /// </summary>
    [Serializable]
    public class AskStartShareRequest : IRequestData
    {
        public bool JustGetInfo { get; set; }
        public bool Ask { get; set; }
        public OpenDesktopShareRequest Info { get; set; }
    }
}
