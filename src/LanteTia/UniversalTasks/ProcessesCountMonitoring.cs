/*
 * Counts the processes running on this machine at each call. The count, the computer id and the
 * local time are wrapped as JSON in a MonitoringInformationModel. A single instance is shared
 * through getInstance, and its Timer is created here but not started.
 */
using System.Diagnostics;
using System.Text.Json;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    public class ProcessesCountMonitoring : IUniversalTask
    {
        private static ProcessesCountMonitoring instance;
        private static object syncRoot = new object();
        public int TimesTaken { get; set; }

        public bool Enabled { get; set; }

        public int Type { get; set; }

        public int Id { get; set; }

        public System.Timers.Timer Timer { get; set; }

        public int CompId { get; set; }

        public IMonitoringInformationSender Sender { get; set; }

        protected ProcessesCountMonitoring()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// test inside it stops a duplicate instance.
        /// </summary>
        public static ProcessesCountMonitoring getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new ProcessesCountMonitoring();
                    }
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
            // A fresh snapshot on every call, with nothing cached; the count is the number of
            // Process objects returned for the local machine at this moment.
            var processesCount = Process.GetProcesses().Length;

            ProcessesCountModel processesCountModel = new ProcessesCountModel() { CompId = CompId, Count = processesCount, CurrentDate = DateTime.Now };
            MonitoringInformationModel monitoringInformationModel = new MonitoringInformationModel()
            {
                CompId = CompId,
                Id = Id,
                MonitoringInfoJson = JsonSerializer.Serialize(processesCountModel),
                Type = Type
            };
            return monitoringInformationModel;
        }
    }
}
