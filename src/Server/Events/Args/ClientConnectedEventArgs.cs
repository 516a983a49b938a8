using System;

namespace Snitch.Server.Events.Args
{
    [Serializable]
    public class ClientConnectedEventArgs
    {
        /// <summary>
        /// A string here, while ClientDisconnectedEventArgs uses a Guid.
        /// </summary>
        public string SessionId { get; set; }
    }
}
