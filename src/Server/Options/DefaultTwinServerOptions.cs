using Snitch.Core.Abstractions.Server;
using System;

namespace Snitch.Server.Options
{
    [Serializable]
    public class DefaultTwinServerOptions : IWebTwinServerOptions
    {
        public int TcpPort { get; set; }
        public int UdpPort { get; set; }
        /// <summary>
        /// 1_048_576 bytes is 1 MiB, far above the 1500 used elsewhere.
        /// </summary>
        public int BufferSize { get; set; } = 1_048_576;
        public string DownloadDirectory { get; set; }
        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromMinutes(1);
    }
}
