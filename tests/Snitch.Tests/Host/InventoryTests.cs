using Snitch.Api.CompInfo.Classes.ComputerStatsReceiving;
using Snitch.Api.CompInfo.Classes.Routing.IP4Persisted;
using Snitch.Api.SysSupData.CompInfo;
using Xunit;

namespace Snitch.Tests.Host;

public class InventoryTests : HostTest
{
    [Fact]
    public void GetInfoReportsTheHostData()
    {
        var info = new CompInfo();
        info.GetInfo();

        Assert.Equal("[{\"Name\":\"Microsoft Windows 10 Pro\",\"Version\":\"10.0.19045\"}]", info.Osversion);
        Assert.Contains("\"ProcessorId\":\"BFEBFBFF000406F1\"", info.Processor);
        Assert.Contains("\"ProcessorId\":\"BFEBFBFF000406F2\"", info.Processor);
        Assert.Equal("12 Гб", info.Ram);
        Assert.Contains("\"Name\":\"Disk #0, Partition #1\",\"Size\":465.27,\"logicalDisks\":[{\"Name\":\"C:\",\"Size\":465.27}]", info.DiskSystem);
        Assert.Contains("\"SerialNumber\":\"WD-WCC6Y0123456\"", info.DiskSystem);
        Assert.Contains("{\"Name\":\"Intel(R) HD Graphics 630\",\"AdapterRAM\":1024,\"DriverVersion\":\"26.20.100.7262\"}", info.VideoCard);
        Assert.Equal("1920 x 1080", info.Resolution);
        Assert.Equal("[{\"Manufacturer\":\"ASUSTeK COMPUTER INC.\",\"Model\":\"PRIME B250M-A\",\"SerialNumber\":\"170544519800123\"}]", info.MotherBoard);
        // The adapter with no address is left out.
        Assert.Contains("\"Ip\":[\"198.51.100.23\"]", info.NetworkInterfaces);
        Assert.DoesNotContain("WAN Miniport", info.NetworkInterfaces);
        Assert.Contains("\"Destination\":\"198.51.100.128\",\"Mask\":\"255.255.255.128\",\"Metric1\":\"10\"", info.RouteList);
        Assert.Equal("[{\"Name\":\"Office SSTP\",\"IP\":\"vpn.example.org\",\"Type\":\"SSTP\"},{\"Name\":\"Branch L2TP\",\"IP\":\"192.0.2.40\",\"Type\":\"L2TP\"}]", info.Vpnlist);
        Assert.Contains("\"Name\":\"LibreOffice 7.5.6.2\"", info.SoftInstalled);
        Assert.Equal("[{\"UUID\":\"4C4C4544-0042-3510-8052-B4C04F384D32\",\"IdentifyingNumber\":\"System Serial Number\"}]", HardwareId.JsonResult);
    }

    [Fact]
    public void ClassesWithNoInstancesGiveEmptyResults()
    {
        foreach (var name in new[] { "Win32_PhysicalMemory", "Win32_DiskDrive", "Win32_IP4PersistedRouteTable" })
        {
            File.WriteAllText(Path.Combine(HostDir, "wmi", name + ".json"), "[]");
        }
        File.Delete(Path.Combine(HostDir, "wmi", "Win32_Processor.json"));

        Assert.Equal("0 Гб", RamInfo.JsonResult);
        Assert.Equal("[]", DiskSubsystem.JsonResult);
        Assert.Equal("[]", IP4PersistedRouteTable.JsonResult);
        Assert.Equal("[]", Processor.JsonResult);
    }
}
