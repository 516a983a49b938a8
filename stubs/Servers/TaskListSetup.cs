// Writes the LanteTia task list (AppPath.TaskListFilePath, in the work folder) with all eight
// universal tasks, their targets on this machine: ping and NTP on 127.0.0.1, a local user, a VPN
// entry in the phone book and a route through it, when the work folder has no task list yet, so a
// list the user edited stays. Run by the servers program at every start.
using System.Text.Json;
using Snitch.Core.Config;

namespace Servers;

public static class TaskListSetup
{
    public static void Write()
    {
        if (File.Exists(AppPath.TaskListFilePath))
        {
            return;
        }

        var user = new { UserName = "support", Password = "Support-123", Rights = "Admin", UserFIO = "Support account", UserDescription = "Made by the task agent" };
        var vpn = new { Name = "Office VPN", Type = "SSTP", IP = "127.0.0.1", UserName = "vpnuser", Password = "vpn-pass", RequireMSChap2 = true, preSharedKey = "psk" };
        var route = new { VPNName = "Office VPN", Destination = "10.10.0.0", Mask = 16, Metric = 10 };
        var tasks = new object[]
        {
            new { Name = "RamMonitoring", Id = 1, Type = 1, Interval = 10000, Enabled = true },
            new { Name = "ProcessesCountMonitoring", Id = 2, Type = 2, Interval = 10000, Enabled = true },
            new { Name = "DiskQMonitoring", Id = 3, Type = 3, Interval = 10000, Enabled = true },
            new { Name = "PingMonitoring", Id = 4, Type = 4, Interval = 10000, Enabled = true, Additional = "127.0.0.1" },
            new { Name = "LocalUserCreator", Id = 5, Type = 5, Interval = 3000, Enabled = true, Additional = JsonSerializer.Serialize(user) },
            new { Name = "VPNCreator", Id = 6, Type = 6, Interval = 3000, Enabled = true, Additional = JsonSerializer.Serialize(vpn) },
            new { Name = "RouteCreator", Id = 7, Type = 7, Interval = 6000, Enabled = true, Additional = JsonSerializer.Serialize(route) },
            new { Name = "TimeSynchronizer", Id = 8, Type = 8, Interval = 15000, Enabled = true, Additional = "127.0.0.1" }
        };
        File.WriteAllText(AppPath.TaskListFilePath, JsonSerializer.Serialize(tasks, new JsonSerializerOptions { WriteIndented = true }));
    }
}
