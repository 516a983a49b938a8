using Snitch.Core.Abstractions.Server;
using Snitch.Core.Utilities;
using System;
using System.Collections.Generic;

namespace Snitch.Server.Options
{
    [Serializable]
    public class DefaultObtadexServerOptions : IWebObtadexServerOptions
    {
        public DefaultObtadexServerOptions(string serverIpv4, int serverPort)
        {
            // Only the endpoint is set here; ServerPort is not assigned by this constructor, so it
            // stays 0 unless set separately.
            CoreEndPointTo = IpManager.GetEndPoint(serverIpv4, serverPort);
        }

        public TimeSpan PingDelay { get; set; } = TimeSpan.FromSeconds(5);
        public System.Net.IPEndPoint CoreEndPointTo { get; set; }
        public int ServerPort { get; set; }
        public TimeSpan PingTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan StandartReceiveTimeout { get; set; } = TimeSpan.FromSeconds(3);
        public int ListenOrder { get; set; } = 10;
        public int BufferSize { get; set; } = 1500;
        public int ReceiveThreadNum { get; set; } = 4;
        public int MaxPooledObjects { get; set; } = 10000;
        /// <summary>
        /// 1_048_576 * 10 = 10,485,760 bytes, ten times 1 MiB.
        /// </summary>
        public int ReceiveBufferSize { get; set; } = 1_048_576 * 10;
        public int MaxSimultaneousConnections { get; set; } = 10;
        public int opsToPreAlloc { get; set; } = 2;
        public string DownloadDirectory { get; set; }
        public bool DefaultSinglePacketMode { get; set; } = true;
        public byte Shakal { get; set; } = 1;
        public List<int> TraficLimitVariants { get; set; } = new List<int>() { 86250, 117500, 365000, 625000, 1250000 };
        public bool TraficControl { get; set; } = false;
        public bool QuantumLogs { get; set; }//включение/выключение логов кванта 
    }
}
