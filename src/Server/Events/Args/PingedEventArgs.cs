using System;

namespace Snitch.Server.Events.Args
{
    [Serializable]
    public class PingedEventArgs
    {
        /// <summary>
        /// A string, like ClientConnectedEventArgs.SessionId.
        /// </summary>
        public string SessionId { get; set; }
    }
}
