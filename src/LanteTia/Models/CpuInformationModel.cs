/*
 * Holds one CPU usage reading for a computer, with its timestamp.
 */
namespace LanteTia.Models
{
    public class CpuInformationModel
    {
        public int CompId { get; set; }
        public double Usage{ get; set; }
        public DateTime CurrentDate { get; set; }
    }
}
