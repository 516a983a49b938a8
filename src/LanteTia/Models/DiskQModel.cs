/*
 * Carries one physical disk's averaged queue length, disk time, read, write and split IO figures,
 * with computer and time.
 */
namespace LanteTia.Models
{
    public class DiskQModel
    {
        public int CompId { get; set; }
        public string Letter { get; set; }
        public double DiskQu { get; set; }
        public DateTime CurrentDate { get; set; }
        public double DiskTime { get; set; }
        public double DiskWrite { get; set; }
        public double DiskRead { get; set; }
        public double DiskSplitIo { get; set; }
    }
}
