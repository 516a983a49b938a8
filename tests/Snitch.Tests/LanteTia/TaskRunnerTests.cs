using System.Collections.Concurrent;
using global::LanteTia;
using global::LanteTia.Interfaces;
using global::LanteTia.Models;
using global::LanteTia.UniversalTasks;
using Microsoft.Extensions.Logging.Abstractions;
using Snitch.Tests.Host;
using Xunit;

namespace Snitch.Tests.LanteTia;

public class TaskRunnerTests : HostTest
{
    private class FakeSender : IMonitoringInformationSender
    {
        public ConcurrentQueue<MonitoringInformationModel> Sent { get; } = new();

        public void Send(MonitoringInformationModel monitoringInformationModel) => Sent.Enqueue(monitoringInformationModel);
    }

    private TaskRunner StartRunner(FakeSender sender, string items)
    {
        var list = Path.Combine(HostDir, "tasks.json");
        File.WriteAllText(list, "[" + items + "]");
        var runner = new TaskRunner(list, sender, 42, NullLogger.Instance);
        runner.Start();
        return runner;
    }

    [Fact]
    public void FailingTaskIsLogged_OthersGoOnSending()
    {
        File.WriteAllText(Path.Combine(HostDir, "wmi/Win32_OperatingSystem.json"), "[{\"TotalVisibleMemorySize\": 100, \"FreePhysicalMemory\": 50}]");
        VPNCreator.getInstance().WasRunned = false;
        var sender = new FakeSender();

        var runner = StartRunner(sender,
            "{\"Name\":\"VPNCreator\",\"Id\":1,\"Type\":2,\"Interval\":20,\"Enabled\":true,\"Additional\":\"not json\"}," +
            "{\"Name\":\"RamMonitoring\",\"Id\":2,\"Type\":1,\"Interval\":20,\"Enabled\":true}");
        SpinWait.SpinUntil(() => sender.Sent.Count >= 3, 5000);
        runner.Stop();

        Assert.True(sender.Sent.Count >= 3);
        Assert.All(sender.Sent, m => Assert.Equal((2, 1, 42), (m.Id, m.Type, m.CompId)));
        Assert.False(VPNCreator.getInstance().WasRunned);
    }

    [Fact]
    public void LimitedTaskRunsOnce_MissingEntryReportsNotCreated()
    {
        var task = RouteCreator.getInstance();
        task.WasRunned = false;
        task.TimesTaken = 0;
        var sender = new FakeSender();

        var runner = StartRunner(sender,
            "{\"Name\":\"RouteCreator\",\"Id\":3,\"Type\":5,\"Interval\":20,\"Enabled\":true," +
            "\"Additional\":\"{\\\"VPNName\\\":\\\"none\\\",\\\"Destination\\\":\\\"10.2.0.0\\\",\\\"Mask\\\":24,\\\"Metric\\\":1}\"}");
        SpinWait.SpinUntil(() => !task.Timer.Enabled, 5000);
        Thread.Sleep(100);
        runner.Stop();

        Assert.Contains("10.2.0.0/24 was not created", Assert.Single(sender.Sent).MonitoringInfoJson);
        Assert.Equal(1, task.TimesTaken);
    }
}
