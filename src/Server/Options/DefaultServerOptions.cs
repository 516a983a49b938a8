using Snitch.Core.Abstractions.Server;
using System;
using System.Net.Sockets;

namespace Snitch.Server.Options
{
    [Serializable]
    public class DefaultServerOptions : IWebServerOptions
    {
        /// <summary>
        /// ServerPort has no default and stays 0 unless set.
        /// </summary>
        public int ServerPort { get; set; }
        public int BufferSize { get; set; } = 1500;
        public ProtocolType ProtocolType { get; set; } = ProtocolType.Tcp;
        public SocketType SocketType { get; set; } = SocketType.Stream;
        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(60);
        public int MaxSimultaneousConnections { get; set; } = 100_000;
        /// <summary>
        /// Defaults to 1500, the same as BufferSize.
        /// </summary>
        public int ReceiveBufferSize { get; set; } = 1500;
        public int opsToPreAlloc { get; set; } = 2;
        public string DownloadDirectory { get; set; }
    }
}
