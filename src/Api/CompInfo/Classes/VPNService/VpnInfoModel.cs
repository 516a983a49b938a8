/*
 * Reports the RAS phone book's VPN entries as JSON. JsonResult opens the book, builds one object
 * per entry from its name, its phone-number address and the type label from SetType, and
 * serializes the list.
 */
using DotRas;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.VPNService;

public class VpnInfoModel
{
    public string Name { get; set; }
    public string IP { get; set; }
    public string Type { get; set; }

    /// <summary>
    /// Only the three Only strategies set Type, so an entry with any other strategy serializes with
    /// Type null.
    /// </summary>
    public void SetType(RasVpnStrategy vpnStrategy)
    {
        if (vpnStrategy == RasVpnStrategy.SstpOnly)
            Type = "SSTP";

        if (vpnStrategy == RasVpnStrategy.L2tpOnly)
            Type = "L2TP";

        if (vpnStrategy == RasVpnStrategy.PptpOnly)
            Type = "PPTP";
    }

    public static string JsonResult => GetVpnList().Result;

    private static async Task<string> GetVpnList()
    {
        var json = "";

        // Any failure, from opening the phone book to serializing, is swallowed and yields an
        // empty string; an empty phone book yields "[]".
        try
        {
            using var rasPhoneBook = new RasPhoneBook();
            rasPhoneBook.Open();
            List<VpnInfoModel> vpnInfoModels = new List<VpnInfoModel>();
            foreach (RasEntry rasEntry in rasPhoneBook.Entries)
            {
                VpnInfoModel vpnInfo = new VpnInfoModel();
                vpnInfo.Name = rasEntry.Name;
                vpnInfo.IP = rasEntry.PhoneNumber;
                vpnInfo.SetType(rasEntry.VpnStrategy);
                vpnInfoModels.Add(vpnInfo);
            }

            json = JsonSerializer.Serialize(vpnInfoModels);
        }
        catch
        {
        }

        return json;
    }
}
