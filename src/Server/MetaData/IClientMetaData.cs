using System;
using System.Net.Sockets;
using Snitch.Core.Abstractions.Server;

namespace Snitch.Server.MetaData
{
    public abstract class IClientMetaData
    {
        public Guid SessionId { get; set; }
        public IClientsControl Control { get; set; }
        public System.DateTime LastPingTime { get; set; } = new DateTime();

        private System.Timers.Timer Timer;

        /// <summary>
        /// Interval is in milliseconds; 20000 is 20 seconds. AutoReset is false, so the timer fires
        /// once unless restarted.
        /// </summary>
        public void InitializeTimeOutTimer(int interval = 20000)
        {
            Timer = new System.Timers.Timer();
            Timer.Interval = interval;
            Timer.AutoReset = false;
            Timer.Enabled = true;
            Timer.Elapsed += new System.Timers.ElapsedEventHandler(TimeOut);
            Timer.Start();
        }

        private async void TimeOut(object sender, EventArgs e)
        {
            // The timer is closed before the kick so this session's timeout fires only once.
            Timer.Close();
            Control.KickSleepyAss(this);
        }

        /// <summary>
        /// Requires InitializeTimeOutTimer first, otherwise Timer is null. Stop then Start restarts
        /// the full interval.
        /// </summary>
        public void ResetTimer()
        {
            Timer.Stop();
            Timer.Start();
        }
    }
}
