/*
 * Reads total and free physical memory from Win32_OperatingSystem through WMI on each call. It
 * derives used memory and the free share as a truncated whole percentage, then sends these as JSON
 * with the computer id and local time. A single instance is shared through getInstance.
 */
using System.Management;
using System.Text.Json;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class RamMonitoring:IUniversalTask
    {
        private static RamMonitoring instance;
        private static object syncRoot = new object();
        public int TimesTaken { get; set; }

        public bool Enabled { get; set; }

        public int Type { get; set; }

        public int Id { get; set; }

        public System.Timers.Timer Timer { get; set; }

        public int CompId { get; set; }

        public IMonitoringInformationSender Sender { get; set; }
        protected RamMonitoring()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
        }

        public static RamMonitoring getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new RamMonitoring();
                    }
                }
            }
            return instance;
        }

        public MonitoringInformationModel GetMonitoringModelToSend()
        {
            using ManagementObjectSearcher ramdata = new ManagementObjectSearcher("SELECT TotalVisibleMemorySize,FreePhysicalMemory FROM Win32_OperatingSystem");

            // These stay 0 if the query returns no row.
            ulong total=0;
            ulong free=0;
            ulong used=0;

            using ManagementObjectCollection ramresults = ramdata.Get();
            // If several rows come back, the values of the last one are kept.
            foreach (ManagementObject ramResult in ramresults)
            {
                total = Convert.ToUInt64(ramResult["TotalVisibleMemorySize"]);
                free = Convert.ToUInt64(ramResult["FreePhysicalMemory"]);
                used = (total - free);
            }

            // Free uses unsigned integer division and truncates: total 8,000,000 and free
            // 2,000,003 give 200,000,300 / 8,000,000 = 25. A zero total makes this throw
            // DivideByZeroException, and Convert.ToInt32 throws OverflowException for any value
            // above int.MaxValue.
            RamConditionModel ramConditionModel = new RamConditionModel
            {
                CompId = CompId,
                TotalRam = Convert.ToInt32(total),
                FreeRam = Convert.ToInt32(free),
                UsedRam = Convert.ToInt32(used),
                Free = Convert.ToInt32((free * 100 )/ total),
                CurrentDate = DateTime.Now,

            };

            MonitoringInformationModel monitoringInformationModel = new MonitoringInformationModel
            {
                CompId = CompId,
                Id = Id,
                MonitoringInfoJson = JsonSerializer.Serialize(ramConditionModel),
                Type = Type
            };

            return monitoringInformationModel;
        }
    }
}
