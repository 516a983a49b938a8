using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// All connect details travel as strings; ClipboardServerPort is a string, not an int, so
    /// callers must parse it.
    /// </summary>
    [Serializable]
    public class ConnectToDesktopRequest : IRequestData
    {
        public string ConnectString { get; set; }
        public string WLConnectString { get; set; }
        public string ClipboardServerPort { get; set; }
        public string MyConnectString { get; set; }
        public bool ShareTextBufferBool { get; set; }
    }
}
