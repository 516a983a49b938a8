using LanteTia.Models;

namespace LanteTia.Interfaces
{
    /// <summary>
    /// Delivers a task's result to the server.
    /// </summary>
    public interface IMonitoringInformationSender
    {
        void Send(MonitoringInformationModel monitoringInformationModel);
    }
}
