using LanteTia.Models;

namespace LanteTia.Interfaces
{
    /// <summary>
    /// What every universal task shares: its timer, its identity from the task list, where its
    /// results go and the call that produces the next result (null means nothing to send).
    /// </summary>
    public interface IUniversalTask
    {
        System.Timers.Timer Timer { get; set; }
        int TimesTaken { get; set; }
        bool Enabled { get; set; }
        int Type { get; set; }
        int Id { get; set; }
        int CompId { get; set; }
        IMonitoringInformationSender Sender { get; set; }

        MonitoringInformationModel GetMonitoringModelToSend();
    }
}
