/*
 * Envelope the tasks return: task type, id, computer id and JSON payload text.
 */
namespace LanteTia.Models
{
    public class MonitoringInformationModel
    {
        public int Type { get; set; }
        public int Id { get; set; }
        public int CompId { get; set; }
        public string MonitoringInfoJson { get; set; }
    }
}
