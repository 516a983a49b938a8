/*
 * RAM snapshot filled by RamMonitoring: sizes in the units WMI reports, plus Free as a whole
 * percentage.
 */
namespace LanteTia.Models
{
    public class RamConditionModel
    {
        public int TotalRam { get; set; }
        public int FreeRam { get; set; }
        public int UsedRam { get; set; }
        public DateTime CurrentDate { get; set; }
        public int CompId { get; set; }
        public int Free { get; set; }
    }
}
