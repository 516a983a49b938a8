using System.Net;
using System.Text.Json;
using global::LanteTia.Models;
using global::LanteTia.UniversalTasks;
using Servers;
using Snitch.Api.CompInfo.Classes.LocalUsersOperations;
using Snitch.Api.CompInfo.Classes.VPNService;
using Snitch.Tests.Host;
using Xunit;

namespace Snitch.Tests.LanteTia;

public class TaskTests : HostTest
{
    private string HostFile(string name) => Path.Combine(HostDir, name);

    [Fact]
    public void RamMonitoring_ReportsSizesAndFreePercent()
    {
        File.WriteAllText(HostFile("wmi/Win32_OperatingSystem.json"), "[{\"TotalVisibleMemorySize\": 8000000, \"FreePhysicalMemory\": 2000000}]");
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
    public void DiskQMonitoring_AveragesEachDisksCounters()
    {
        var task = DiskQMonitoring.getInstance();
        task.getCurrentDiskQueueLength();
        File.WriteAllText(HostFile("perf/PhysicalDisk.json"), File.ReadAllText(HostFile("perf/PhysicalDisk.json"))
            .Replace("\"Current Disk Queue Length\": 1, \"% Disk Time\": 12.5", "\"Current Disk Queue Length\": 3, \"% Disk Time\": 12.5"));
        task.getCurrentDiskQueueLength();

        var disks = JsonSerializer.Deserialize<List<DiskQModel>>(task.GetMonitoringModelToSend().MonitoringInfoJson);

        Assert.Equal((2, 12.5, 524288), (disks[0].DiskQu, disks[0].DiskTime, disks[0].DiskRead));
        Assert.Equal(("1 D:", 0, 3.25), (disks[1].Letter, disks[1].DiskQu, disks[1].DiskTime));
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
    public void LocalUserCreator_CreatesAnAdmin_ThenModifiesItAsAUser()
    {
        var task = LocalUserCreator.getInstance();
        task.WasRunned = false;
        task.Additional = "{\"UserName\":\"helper\",\"Password\":\"Pass-1\",\"Rights\":\"Admin\",\"UserFIO\":\"Helper\",\"UserDescription\":\"\"}";

        Assert.Contains("User helper was added", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Null(task.GetMonitoringModelToSend());
        Assert.Equal(new[] { "Administrators" }, cAD.GetUserGroups("helper"));

        task.WasRunned = false;
        task.Additional = "{\"UserName\":\"helper\",\"Password\":\"Pass-2\",\"Rights\":\"User\"}";

        Assert.Contains("User helper was modified", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.True(cAD.OldValidateCredentials("helper", "Pass-2"));
        Assert.True(cAD.IsUserGroupMember("helper", "Users"));
    }

    [Fact]
    public void VPNCreator_CreatesThenModifiesTheEntry_UnknownTypeKeepsDefaultStrategy()
    {
        var task = VPNCreator.getInstance();
        task.WasRunned = false;
        task.Additional = "{\"Name\":\"office\",\"Type\":\"IKEv9\",\"IP\":\"127.0.0.1\",\"UserName\":\"u\",\"Password\":\"p\",\"preSharedKey\":\"k\"}";

        Assert.Contains("office was created", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Null(task.GetMonitoringModelToSend());
        Assert.Contains("{\"Name\":\"office\",\"IP\":\"127.0.0.1\",\"Type\":null}", VpnInfoModel.JsonResult);

        task.WasRunned = false;
        task.Additional = "{\"Name\":\"office\",\"Type\":\"L2TP\",\"IP\":\"127.0.0.2\",\"UserName\":\"u\",\"Password\":\"p\",\"preSharedKey\":\"k\"}";

        Assert.Contains("office was modified", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.EndsWith("{\"Name\":\"office\",\"IP\":\"127.0.0.2\",\"Type\":\"L2TP\"}]", VpnInfoModel.JsonResult);
    }

    [Fact]
    public void RouteCreator_AddsTheRouteToTheEntry()
    {
        File.WriteAllText(HostFile("rasphone.json"), "[{\"Name\":\"it's office\",\"PhoneNumber\":\"127.0.0.1\",\"VpnStrategy\":\"SstpOnly\"}]");
        var task = RouteCreator.getInstance();
        task.WasRunned = false;
        task.Additional = "{\"VPNName\":\"it's office\",\"Destination\":\"10.1.0.0\",\"Mask\":16,\"Metric\":5}";

        Assert.Contains("10.1.0.0/16 was created", task.GetMonitoringModelToSend().MonitoringInfoJson);
        Assert.Contains("\"DestinationPrefix\": \"10.1.0.0/16\"", File.ReadAllText(HostFile("rasphone.json")));
    }

    [Fact]
    public void TimeSynchronizer_SetsTheHostClockFromTheNtpServer()
    {
        using var ntp = NtpServer.Start(new IPEndPoint(IPAddress.Parse("127.0.0.123"), 123));
        var task = TimeSynchronizer.getInstance();
        task.Additional = "127.0.0.123";

        Assert.Null(task.GetMonitoringModelToSend());

        var set = DateTime.Parse(File.ReadAllText(HostFile("systemtime.txt"))).ToUniversalTime();
        // The offset from the exchange's timestamps may put the time a moment past this clock's.
        Assert.InRange(set, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(1));
    }
}
