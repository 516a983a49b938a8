/*
 * Gathers a snapshot of the machine. Identity comes from Environment; hardware, network, VPN,
 * route and software details come from each collector's JsonResult or, for the OS, from
 * osinfostatic. Every collector string passes through UnicodeToUTF8 before it is stored, and
 * PublicId is left as it is.
 */
using Snitch.Api.CompInfo.Classes.ComputerStatsReceiving;
using Snitch.Api.CompInfo.Classes.Routing.IP4Persisted;
using Snitch.Api.CompInfo.Classes.VPNService;
using System;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Snitch.Api.SysSupData.CompInfo;

public class CompInfo
{
    public string PublicId { get; set; }
    public string MachineName { get; set; }
    public string UserName { get; set; }
    public string DomainName { get; set; }
    public string Osversion { get; set; }
    public bool Is64Bit { get; set; }
    public string Processor { get; set; }
    public string Ram { get; set; }
    public string DiskSystem { get; set; }
    public string VideoCard { get; set; }
    public string Resolution { get; set; }
    public string MotherBoard { get; set; }
    public string NetworkInterfaces { get; set; }
    public string RouteList { get; set; }
    public string Vpnlist { get; set; }
    public string SoftInstalled { get; set; }

    public void GetInfo()
    {
        MachineName = Environment.MachineName;
        UserName = Environment.UserName;
        DomainName = Environment.UserDomainName;
        Osversion = UnicodeToUTF8(OSInfo.osinfostatic());
        Is64Bit = Environment.Is64BitOperatingSystem;
        Processor = UnicodeToUTF8(Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.Processor.JsonResult);
        Ram = UnicodeToUTF8(RamInfo.JsonResult);
        DiskSystem = UnicodeToUTF8(DiskSubsystem.JsonResult);
        VideoCard = UnicodeToUTF8(Videocard.JsonResult);
        Resolution = UnicodeToUTF8(ScreenResolution.JsonResult);
        MotherBoard = UnicodeToUTF8(Motherboard.JsonResult);
        NetworkInterfaces = UnicodeToUTF8(NetworkInterface.JsonResult);
        Vpnlist = UnicodeToUTF8(VpnInfoModel.JsonResult);
        RouteList = UnicodeToUTF8(IP4PersistedRouteTable.JsonResult);
        SoftInstalled = UnicodeToUTF8(SoftList.JsonResult);
    }

    private static string UnicodeToUTF8(string from)
    {
        return Regex.Unescape(from);
    }
}
