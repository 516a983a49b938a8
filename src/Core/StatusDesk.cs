using System;
using System.Net.Sockets;

namespace Snitch.Core
{
    /// <summary>
    /// All flags start false; TeredoStatus is a string and starts null.
    /// </summary>
    [Serializable]
    public class StatusDesk
    {
        public bool WorkerHandShakeServerConnect { get; set; } = false;
        public bool ClientHandShakeServerConnect { get; set; } = false;
        public bool LVUCApiConnect { get; set; } = false;
        public string TeredoStatus { get; set; }
        public bool DownloadUpdatingStatus { get; set; } = false;
        public bool UpdatingStatus { get; set; } = false;
        public bool FailUpdatingStatus { get; set; } = false;
    }
}
