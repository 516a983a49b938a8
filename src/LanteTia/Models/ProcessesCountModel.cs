/*
 * Process count snapshot for a computer, filled by ProcessesCountMonitoring.
 */
namespace LanteTia.Models
{
    public class ProcessesCountModel
    {
        public int CompId { get; set; }
        public int Count { get; set; }
        public DateTime CurrentDate { get; set; }
    }
}
