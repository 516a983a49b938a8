using System;

namespace Snitch.Server.Events.Args
{
    [Serializable]
    public class ClientDisconnectedEventArgs
    {
        /// <summary>
        /// A Guid, the same type as IClientMetaData.SessionId.
        /// </summary>
        public Guid SessionId { get; set; }
    }
}
