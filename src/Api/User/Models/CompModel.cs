/*
 * Describes one computer, for the server and for the local comp.json file. GetComputerInfo fills
 * the identity fields every time. For a Local connector it then collects full hardware, network,
 * VPN, route and software details; for other connectors it collects only version data and blanks
 * the detail strings. CompResponseModel is the separate shape of the server's reply, carrying
 * assigned ids, update flags and file ids.
 */
using System;
using System.Text.Json.Serialization;
using Snitch.Api.CompInfo.Classes.ComputerStatsReceiving;
using Snitch.Api.CompInfo.Classes.Routing.IP4Persisted;
using Snitch.Api.CompInfo.Classes.VPNService;
using Snitch.Api.CompInfo.Classes.Software;
using Snitch.Core.Abstractions.Interface;
using Connector = Snitch.Api.User.Connector;

namespace Snitch.Api.User.Models;

public class CompModel : ISaveToFileAble, IReadFromFileAble
{
    [JsonIgnore] public const string FileNameToSave = @"\comp.json";

    public int OrgId { get; set; }

    public int ClientId { get; set; }

    public int CompId { get; set; }

    public string Name { get; set; }

    public string DomainName { get; set; }

    public DateTime LastTimeStarted { get; set; }

    public string Osversion { get; set; }

    public string NetworkInterfaces { get; set; }

    public string Processor { get; set; }

    public string Ram { get; set; }

    public string DiskSystem { get; set; }

    public string VideoCard { get; set; }

    public string Resolution { get; set; }

    public string SoftInstalled { get; set; }

    public string MotherBoard { get; set; }

    public string UserList { get; set; }

    public string RouteList { get; set; }

    public string Vpnlist { get; set; }

    public string HardwareId { get; set; }

    public int PublicId { get; set; }

    [JsonIgnore] public string FileName { get; set; }

    public string ClientVersion { get; set; }

    public string ServiceVersion { get; set; }

    public string UpdaterVersion { get; set; }

    public bool Restored { get; set; }

    public bool TestUpdate { get; set; }

    public bool SelfContained { get; set; }

    public bool Is64Bit { get; set; }
    
    public SoftResourceInfo[] SoftResourceInfos { get; set; }
    
    public SoftResourceInfo[] UpdateFileInfos { get; set; }

    /// <summary>
    /// For Local, the OS text comes from OSInfo.JsonResult, with osinfostatic as the fallback when
    /// that throws; the other collectors are not guarded, so their exceptions reach the caller. For
    /// any other connector type the detail strings become "" rather than null, so they still appear
    /// in the JSON as empty strings.
    /// </summary>
    public void GetComputerInfo(Connector.TypeOfConnector typeOfConnector, bool selfContained)
    {
        LastTimeStarted = DateTime.Now;
        Name = Environment.MachineName;
        DomainName = Environment.UserDomainName;
        SelfContained = selfContained;
        Is64Bit = Environment.Is64BitOperatingSystem;
        // Collected for both connector types, unlike the detail fields below.
        HardwareId = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.HardwareId.JsonResult;

        // UserList is not touched in this branch, so it keeps whatever value it already had.
        if (typeOfConnector == Connector.TypeOfConnector.Local)
        {
            try
            {
                Osversion = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.OSInfo.JsonResult;
            }
            catch
            {
                Osversion = OSInfo.osinfostatic();
            }

            NetworkInterfaces = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.NetworkInterface.JsonResult;
            Processor = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.Processor.JsonResult;
            Ram = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.RamInfo.JsonResult;
            DiskSystem = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.DiskSubsystem.JsonResult;
            VideoCard = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.Videocard.JsonResult;
            Resolution = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.ScreenResolution.JsonResult;
            SoftInstalled = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.SoftList.JsonResult;
            MotherBoard = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.Motherboard.JsonResult;
            Vpnlist = VpnInfoModel.JsonResult;
            RouteList = IP4PersistedRouteTable.JsonResult;
        }
        else
        {
            // Self-contained installs report a list of resource versions and clear
            // UpdateFileInfos. The other layout reports three separate version strings instead and
            // leaves SoftResourceInfos and UpdateFileInfos as they were.
            if (selfContained)
            {
                SoftResourceInfos = 
                    SoftwareVersions.GetSelfContainedCurentVersions();

                UpdateFileInfos = null;
            }
            else
            {
                var versions = SoftwareVersions.GetCurrentVersions();
                ClientVersion = versions.ClientVersion.ToString();
                ServiceVersion = versions.ServiceVersion.ToString();
                UpdaterVersion = versions.UpdaterVersion.ToString();
            }
            
            Osversion = "";
            NetworkInterfaces = "";
            Processor = "";
            Ram = "";
            DiskSystem = "";
            VideoCard = "";
            Resolution = "";
            SoftInstalled = "";
            MotherBoard = "";
            UserList = "";
            Vpnlist = "";
            RouteList = "";
        }

        FileName = FileNameToSave;

        // A zero PublicId is replaced with 999999999; any nonzero value, such as one loaded from
        // file, is kept.
        if (PublicId == 0) PublicId = 999999999;
    }

    private static bool is64Bit =>
        System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8;


    /// <summary>
    /// Sets FileName, which carries JsonIgnore, so instances that a JSON reader creates through
    /// this constructor have it too.
    /// </summary>
    public CompModel()
    {
        FileName = FileNameToSave;
    }
}

/// <summary>
/// With default System.Text.Json options, names match case-sensitively, so the reply's keys must be
/// spelled exactly as declared, for example orgId but Restored.
/// </summary>
public class CompResponseModel
{
    public int orgId { get; set; }

    public int clientId { get; set; }

    public int publicId { get; set; }

    public int compId { get; set; }

    public string name { get; set; }

    public bool Restored { get; set; }

    /// <summary>
    /// Stays false when the reply omits the key.
    /// </summary>
    public bool NeedUpdate { get; set; } = false;

    public bool NeedTestUpdate { get; set; } = false;

    public int[] IdsFiles { get; set; }
}
