/*
 * Describes one partition's volume, free and used space and their percentages, for a computer at a
 * given time.
 */
namespace LanteTia.Models
{
    class PartitionModel
    {
        public string Letter { get; set; }
        public int Volume { get; set; }
        public int Free { get; set; }
        public int Used { get; set; }
        public int Percentagefree { get; set; }
        public int Percentageused { get; set; }
        public DateTime CurrentDate { get; set; }
        public int CompId { get; set; }
    }
}
