/*
 * Runs a ping test each time it is asked, using the targets in Additional. The string returned by
 * TraceRoute.GetPingTestResult becomes the payload unchanged. Unlike the one-time creator tasks,
 * it keeps no run limit, and a single instance is shared through getInstance.
 */
using System.Collections.Generic;
using System.Text.Json;
using LanteTia.Classes;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class PingMonitoring:IUniversalTask, IUseAdditional
    {
        private static PingMonitoring instance;
        private static object syncRoot = new object();
        public int TimesTaken { get; set; }

        public bool Enabled { get; set; }

        public int Type { get; set; }

        public int Id { get; set; }
        public System.Timers.Timer Timer { get; set; }

        public int CompId { get; set; }

        public IMonitoringInformationSender Sender { get; set; }

        public string Additional { get; set; }

        /// <summary>
        /// Kept on the shared instance and passed by reference, so whatever GetPingTestResult
        /// leaves in it carries over to the next call.
        /// </summary>
        List<TraceRoute> TR = new List<TraceRoute>();

        protected PingMonitoring()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
        }

        public static PingMonitoring getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new PingMonitoring();
                    }
                }
            }

            return instance;
        }
        public MonitoringInformationModel GetMonitoringModelToSend()
        {
            // Used as is, not serialized again as the other tasks do with their models.
            string pingInfo = TraceRoute.GetPingTestResult(ref TR, Additional, CompId);
             
            MonitoringInformationModel monitoringInformationModel = new MonitoringInformationModel()
            {
                CompId = CompId,
                Id = Id,
                MonitoringInfoJson = pingInfo,
                Type = Type
            };

            return monitoringInformationModel;
        }
    }
}
