/*
 * Synchronizes time through SNTP: when asked for a result, it constructs an SNTPClient from
 * Additional and returns null, so this task never produces a MonitoringInformationModel.
 */
using LanteTia.Classes;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class TimeSynchronizer : IUniversalTask, IUseAdditional
    {
        private static TimeSynchronizer instance;
        private static object syncRoot = new object();
        public int TimesTaken { get; set; }
        public bool Enabled { get; set; }

        public int Type { get; set; }

        public int Id { get; set; }

        public System.Timers.Timer Timer { get; set; }

        public int CompId { get; set; }

        public IMonitoringInformationSender Sender { get; set; }

        public IFileGetter FileGetter { get; set; }

        public string Additional { get; set; }
        protected TimeSynchronizer()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
        }

        public static TimeSynchronizer getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null) instance = new TimeSynchronizer();
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
            // The object is not kept, so only what its constructor does has any effect here.
            new SNTPClient(Additional);
            return null;
        }
    }
}
