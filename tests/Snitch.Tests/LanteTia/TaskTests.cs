using Xunit;
using System.Net;
using System.Text.Json;
using global::LanteTia.Models;
using global::LanteTia.UniversalTasks;
using Servers;
using Snitch.Api.CompInfo.Classes.VPNService;

namespace Snitch.Tests.LanteTia;

[Collection("HostState")]
public class TaskTests
{
    [Fact]
    public void RamMonitoring_ReportsSizesAndFreePercent()
    {
        using var host = new HostDir();
        host.Write("wmi/Win32_OperatingSystem.json", "[{\"TotalVisibleMemorySize\": 8000000, \"FreePhysicalMemory\": 2000000}]");
        var task = RamMonitoring.getInstance();
        task.CompId = 7;

        var ram = JsonSerializer.Deserialize<RamConditionModel>(task.GetMonitoringModelToSend().MonitoringInfoJson);

        Assert.Equal((8000000, 2000000, 6000000, 25, 7), (ram.TotalRam, ram.FreeRam, ram.UsedRam, ram.Free, ram.CompId));
    }

    [Fact]
    public void ProcessesCountMonitoring_CountsThisMachinesProcesses()
    {
        var count = JsonSerializer.Deserialize<ProcessesCountModel>(
            ProcessesCountMonitoring.getInstance().GetMonitoringModelToSend().MonitoringInfoJson).Count;

        Assert.InRange(count, 2, 100000);
    }

    [Fact]
    public void PingMonitoring_KeepsHopStatisticsAcrossCalls()
    {
        var task = PingMonitoring.getInstance();
        task.Additional = "127.0.0.1";

        task.GetMonitoringModelToSend();
        var hops = JsonDocument.Parse(task.GetMonitoringModelToSend().MonitoringInfoJson).RootElement;

        var last = hops[hops.GetArrayLength() - 1];
        Assert.Equal("127.0.0.1", last.GetProperty("Address").GetString());
        Assert.Equal(2, last.GetProperty("Sent").GetInt32());
        Assert.Equal(2, last.GetProperty("Received").GetInt32());
    }

    [Fact]
    public void TimeSynchronizer_SetsTheHostClockFromTheNtpServer()
    {
        using var host = new HostDir();
        using var ntp = NtpServer.Start(new IPEndPoint(IPAddress.Parse("127.0.0.123"), 123));
        var task = TimeSynchronizer.getInstance();
        task.Additional = "127.0.0.123";

        Assert.Null(task.GetMonitoringModelToSend());

        var set = DateTime.Parse(File.ReadAllText(host.Path("systemtime.txt"))).ToUniversalTime();
        Assert.InRange(set, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
    }

    [Fact]
    public void VPNCreator_CreatesThenModifiesTheEntry_UnknownTypeKeepsDefaultStrategy()
    {
        using var host = new HostDir();
        var task = VPNCreator.getInstance();
        task.WasRunned = false;
        task.Additional = "{\"Name\":\"office\",\"Type\":\"IKEv9\",\"IP\":\"127.0.0.1\",\"UserName\":\"u\",\"Password\":\"p\",\"preSharedKey\":\"k\"}";

        Assert.Contains("office was created", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Null(task.GetMonitoringModelToSend());
        Assert.Contains("\"IP\":\"127.0.0.1\",\"Type\":null", VpnInfoModel.JsonResult);

        task.WasRunned = false;
        task.Additional = "{\"Name\":\"office\",\"Type\":\"L2TP\",\"IP\":\"127.0.0.2\",\"UserName\":\"u\",\"Password\":\"p\",\"preSharedKey\":\"k\"}";

        Assert.Contains("office was modified", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Equal("[{\"Name\":\"office\",\"IP\":\"127.0.0.2\",\"Type\":\"L2TP\"}]", VpnInfoModel.JsonResult);
    }

    [Fact]
    public void RouteCreator_AddsTheRouteToTheEntry()
    {
        using var host = new HostDir();
        host.Write("rasphone.json", "[{\"Name\":\"it's office\",\"PhoneNumber\":\"127.0.0.1\",\"VpnStrategy\":\"SstpOnly\"}]");
        var task = RouteCreator.getInstance();
        task.WasRunned = false;
        task.Additional = "{\"VPNName\":\"it's office\",\"Destination\":\"10.1.0.0\",\"Mask\":16,\"Metric\":5}";

        Assert.Contains("10.1.0.0/16 was created", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Contains("\"DestinationPrefix\": \"10.1.0.0/16\"", File.ReadAllText(host.Path("rasphone.json")));
    }
}
