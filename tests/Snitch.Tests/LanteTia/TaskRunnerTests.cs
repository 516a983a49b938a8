using Xunit;
using global::LanteTia;
using global::LanteTia.UniversalTasks;
using Microsoft.Extensions.Logging.Abstractions;

namespace Snitch.Tests.LanteTia;

[Collection("HostState")]
public class TaskRunnerTests
{
    private static TaskRunner StartRunner(HostDir host, FakeSender sender, string items)
    {
        host.Write("tasks.json", "[" + items + "]");
        var runner = new TaskRunner(host.Path("tasks.json"), sender, 42, NullLogger.Instance);
        runner.Start();
        return runner;
    }

    [Fact]
    public void FailingTaskIsLogged_OthersGoOnSending()
    {
        using var host = new HostDir();
        host.Write("wmi/Win32_OperatingSystem.json", "[{\"TotalVisibleMemorySize\": 100, \"FreePhysicalMemory\": 50}]");
        VPNCreator.getInstance().WasRunned = false;
        var sender = new FakeSender();

        var runner = StartRunner(host, sender,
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
        using var host = new HostDir();
        RouteCreator.getInstance().WasRunned = false;
        var sender = new FakeSender();

        var runner = StartRunner(host, sender,
            "{\"Name\":\"RouteCreator\",\"Id\":3,\"Type\":5,\"Interval\":20,\"Enabled\":true," +
            "\"Additional\":\"{\\\"VPNName\\\":\\\"none\\\",\\\"Destination\\\":\\\"10.2.0.0\\\",\\\"Mask\\\":24,\\\"Metric\\\":1}\"}");
        SpinWait.SpinUntil(() => !RouteCreator.getInstance().Timer.Enabled, 5000);
        Thread.Sleep(100);
        runner.Stop();

        Assert.Single(sender.Sent);
        Assert.Contains("10.2.0.0/24 was not created", sender.Sent.Single().MonitoringInfoJson);
        Assert.Equal(1, RouteCreator.getInstance().TimesTaken);
    }
}
