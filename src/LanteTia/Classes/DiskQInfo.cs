namespace LanteTia.Classes
{
    /// <summary>
    /// One physical disk's counter readings: the latest sample (Current…) and the averages over
    /// the kept history (Average…); letter holds the counter instance name.
    /// </summary>
    public class DiskQInfo
    {
        public string letter;
        public double CurrentDiskQ { get; set; }
        public double CurrentDiskTime { get; set; }
        public double CurrentDiskRead { get; set; }
        public double CurrentDiskWrite { get; set; }
        public double CurrentDiskSplitIO { get; set; }
        public double AverageDiskQ { get; set; }
        public double AverageDiskTime { get; set; }
        public double AverageDiskRead { get; set; }
        public double AverageDiskWrite { get; set; }
        public double AverageDiskSplitIO { get; set; }

        public DiskQInfo()
        {
        }

        public DiskQInfo(string letter)
        {
            this.letter = letter;
        }
    }
}
