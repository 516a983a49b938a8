/*
 * Samples every physical disk found through WMI and reports rolling averages of its queue length,
 * disk time, read and write rates and split IO. The constructor lists the disks once. It keeps
 * three structures aligned by index: names in DiskN, sample histories in SDisk and the latest
 * results in diskQM. ApplySettings takes one sample and then starts a background thread that
 * repeats the sampling about once a second while iscontinue is set. GetMonitoringModelToSend only
 * reads diskQM, turns each slot into a DiskQModel and serializes the list. The single instance
 * comes from getInstance, a lock-guarded singleton.
 */
using System.Diagnostics;
using System.Management;
using System.Text.Json;
using LanteTia.Classes;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace LanteTia.UniversalTasks
{
    class DiskQMonitoring:IUniversalTask
    {
        private static DiskQMonitoring instance;
        private static object syncRoot = new object();
        /// <summary>
        /// Checked by the sampling thread before each pass; ApplySettings copies Enabled into it,
        /// so clearing it ends the loop after the current pass.
        /// </summary>
        private bool iscontinue;
        /// <summary>
        /// Number of disks found by getStatList; it sizes diskQM and stays 0 if the WMI query
        /// fails.
        /// </summary>
        private int Count;
        private List<string> DiskN = new List<string>();
        /// <summary>
        /// One history list per disk, same index as DiskN, trimmed to the 300 newest samples.
        /// </summary>
        private List<List<DiskQInfo>> SDisk = new List<List<DiskQInfo>>();
        public int TimesTaken { get; set; }
        public bool Enabled { get; set; }
        public int Type { get; set; }
        public int Id { get; set; }
        public System.Timers.Timer Timer { get; set; }
        public int CompId { get; set; }
        public IMonitoringInformationSender Sender { get; set; }

        /// <summary>
        /// Latest raw and averaged figures per disk; each slot is replaced by a new object on every
        /// pass and is null until the first pass.
        /// </summary>
        public DiskQInfo[] diskQM;
        protected DiskQMonitoring()
        {
            Timer = new System.Timers.Timer();
            TimesTaken = 0;
            // Must run before diskQM is allocated, because it sets Count.
            getStatList(ref SDisk, ref DiskN);
            diskQM = new DiskQInfo[Count];
        }

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner test keeps two threads that both saw null from building two instances.
        /// </summary>
        public static DiskQMonitoring getInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new DiskQMonitoring();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Sends the rolling averages, not the latest raw sample, with one shared timestamp for all
        /// disks; every diskQM slot is read, so each must have been filled by a sampling pass
        /// first.
        /// </summary>
        public MonitoringInformationModel GetMonitoringModelToSend()
        {
            var DiskMs = new List<DiskQModel>();
            DateTime CurDate = DateTime.Now;

            for (int i = 0; i < diskQM.Length; i++)
            {
                DiskQModel DiskM = new DiskQModel()
                {
                    CompId = CompId,
                    DiskQu = diskQM[i].AverageDiskQ,
                    Letter = diskQM[i].letter,
                    DiskRead = diskQM[i].AverageDiskRead,
                    DiskSplitIo = diskQM[i].AverageDiskSplitIO,
                    DiskTime = diskQM[i].AverageDiskTime,
                    DiskWrite = diskQM[i].AverageDiskWrite,
                    CurrentDate = CurDate
                };
                DiskMs.Add(DiskM);
            }
            MonitoringInformationModel monitoringInformationModel = new MonitoringInformationModel()
            {
                CompId = CompId,
                Id = Id,
                MonitoringInfoJson = JsonSerializer.Serialize(DiskMs),
                Type = Type
            };
            return monitoringInformationModel;
        }

        public void getStatList(ref List<List<DiskQInfo>> list, ref List<string> Name)
        {
            // Any failure is swallowed and leaves Count at 0, so diskQM is then created empty.
            try
            {
                // Each returned instance becomes one tracked disk; its Name is later used as the
                // PerformanceCounter instance name.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PerfFormattedData_PerfDisk_PhysicalDisk");
                var disks = searcher.Get().Cast<ManagementObject>().Select(mo => new
                {
                    Name = mo["Name"],
                    QueueLength = mo["CurrentDiskQueueLength"],
                }).ToList();
                for (int i = 0; i < disks.Count; i++)
                {
                    Name.Add(Convert.ToString(disks[i].Name));
                    list.Add(new List<DiskQInfo> { });
                }

                Count = disks.Count;
            }
            catch { }

        }

        /// <summary>
        /// For each disk, takes a fresh sample, appends it to that disk's history and recomputes
        /// all five averages over the whole history.
        /// </summary>
        public void getCurrentDiskQueueLength()
        {
            for (int i = 0; i < DiskN.Count; i++)
            {
                var sample = getCurrentDiskQueueLength(DiskN[i]);

                double CDiskQ_Avr = 0;
                double CDiskT_Avr = 0;
                double CDiskRead_Avr = 0;
                double CDiskWrite_Avr = 0;
                double CDiskSplit_Avr = 0;

                SDisk[i].Add(sample);
                // Keeps the 300 newest samples; at one pass per second from Monitor that is about
                // five minutes of history.
                if (SDisk[i].Count > 300) SDisk[i].RemoveAt(0);

                foreach (var x in SDisk[i])
                {
                    if (x != null)
                    {
                        CDiskQ_Avr += x.CurrentDiskQ;
                        CDiskT_Avr += x.CurrentDiskTime;
                        CDiskRead_Avr += x.CurrentDiskRead;
                        CDiskWrite_Avr += x.CurrentDiskWrite;
                        CDiskSplit_Avr += x.CurrentDiskSplitIO;
                    }
                }
                // The divisor is at least 1 because a sample was just added. Example: queue
                // samples 1.0, 2.0 and 4.0 give 7.0 / 3 = 2.333…, rounded to 2.33.
                var A_CDiskQ = Math.Round(CDiskQ_Avr / SDisk[i].Count, 2);
                var A_CDiskT = Math.Round(CDiskT_Avr / SDisk[i].Count, 2);
                var A_CDiskRead = Math.Round(CDiskRead_Avr / SDisk[i].Count, 2);
                var A_CDiskWrite = Math.Round(CDiskWrite_Avr / SDisk[i].Count, 2);
                var A_CDiskSplitIO = Math.Round(CDiskSplit_Avr / SDisk[i].Count, 2);
                // Stores both the newest raw values and the averages; only the averages reach
                // GetMonitoringModelToSend.
                diskQM[i] = new DiskQInfo
                {
                    letter = DiskN[i],
                    CurrentDiskQ = sample.CurrentDiskQ,
                    CurrentDiskRead = sample.CurrentDiskRead,
                    CurrentDiskSplitIO = sample.CurrentDiskSplitIO,
                    CurrentDiskTime = sample.CurrentDiskTime,
                    CurrentDiskWrite = sample.CurrentDiskWrite,
                    AverageDiskQ = A_CDiskQ,
                    AverageDiskTime = A_CDiskT,
                    AverageDiskRead = A_CDiskRead,
                    AverageDiskWrite = A_CDiskWrite,
                    AverageDiskSplitIO = A_CDiskSplitIO
                };
            }

        }

        /// <summary>
        /// Builds new counters for the named disk instance on every call and reads them straight
        /// away.
        /// </summary>
        public DiskQInfo getCurrentDiskQueueLength(String Name)
        {
            DiskQInfo sample = new DiskQInfo(Name);
            PerformanceCounter diskQ = new PerformanceCounter("PhysicalDisk", "Current Disk Queue Length", Name);
            PerformanceCounter diskT = new PerformanceCounter("PhysicalDisk", "% Disk Time", Name);
            PerformanceCounter diskRead = new PerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", Name);
            PerformanceCounter diskWrite = new PerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", Name);
            PerformanceCounter diskSplitIO = new PerformanceCounter("PhysicalDisk", "Split IO/sec", Name);

            // Queue length is an instantaneous counter, so a single read gives its value.
            sample.CurrentDiskQ = Math.Round(diskQ.NextValue(), 2);

            // The other counters are calculated from two readings, so the first NextValue on a new
            // counter returns 0; up to four back-to-back reads are taken until one is nonzero.
            // Example: 0 and then 35.5 stores 35.5, while four zeros store 0.
            for (var i = 0; i < 4; i++)
            {
                sample.CurrentDiskTime = Math.Round(diskT.NextValue(), 2);
                if (sample.CurrentDiskTime != 0) break;
            }

            for (var i = 0; i < 4; i++)
            {
                sample.CurrentDiskRead = Math.Round(diskRead.NextValue(), 2);
                if (sample.CurrentDiskRead != 0) break;
            }

            for (var i = 0; i < 4; i++)
            {
                sample.CurrentDiskWrite = Math.Round(diskWrite.NextValue(), 2);
                if (sample.CurrentDiskWrite != 0) break;
            }

            for (var i = 0; i < 4; i++)
            {
                sample.CurrentDiskSplitIO = Math.Round(diskSplitIO.NextValue(), 2);
                if (sample.CurrentDiskSplitIO != 0) break;
            }

            return sample;
        }

        private void Monitor()
        {
            try
            {
                // Runs as a background thread so it does not keep the process alive; any exception
                // ends the loop silently.
                var t = new Thread(() =>
                {

                    try
                    {
                        while (iscontinue)
                        {
                            getCurrentDiskQueueLength();
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception)
                    { }

                })
                { Priority = ThreadPriority.Highest, IsBackground = true };
                t.Start();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Starts or stops the timer to match Enabled, then takes one synchronous sample so diskQM
        /// is filled before anything reads it. The flag is set before the thread starts because the
        /// thread tests it on entry; when Enabled is false, the new thread exits at its first
        /// check.
        /// </summary>
        public void ApplySettings()
        {
            if (Enabled)
            {
                Timer.Start();
            }
            else
            {
                Timer.Stop();
            }

            getCurrentDiskQueueLength();
            iscontinue = Enabled;
            Monitor();
        }
    }
}
