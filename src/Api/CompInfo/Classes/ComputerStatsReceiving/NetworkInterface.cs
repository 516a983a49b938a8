/*
 * Reports the IP configuration of network adapters from Win32_NetworkAdapterConfiguration as a
 * JSON array. netinterfaces makes two passes over the same WMI collection. The first pass counts
 * adapters to size the array, and the second fills one NetworkInterface per kept adapter with its
 * caption, address lists, DHCP server and MAC. JsonResult passes showall false, so only adapters
 * that have an IPAddress value are kept. Any exception makes the method return an empty string.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class NetworkInterface
    {
        public string Name { get; set; }

        /// <summary>
        /// Ip, Mask, Gateway and Dns hold the string arrays exactly as WMI returns them. Each stays
        /// null when WMI reports no value.
        /// </summary>
        public string[] Ip { get; set; }
        public string[] Mask { get; set; }
        public string[] Gateway { get; set; }
        public string[] Dns { get; set; }
        public string DhcpServer { get; set; }
        public string Mac { get; set; }
        [JsonIgnore]
        public static string JsonResult 
        {
             get 
             {
                return netinterfaces(false).Result;            
             }
        }

        async static Task<string> netinterfaces(bool showall)
        {
            NetworkInterface[] nis = new NetworkInterface[1];
            try
            {

                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapterConfiguration");
                string diag = "";
                using ManagementObjectCollection collection = searcher.Get();

                int totalAdapters = 0;

                if (showall)
                {
                    nis = new NetworkInterface[collection.Count];
                }
                else
                {
                    // Counting first makes the array length match the adapters the second loop
                    // keeps, which are those whose IPAddress is not null.
                    int noEmptyAdapters = 0;
                    foreach (ManagementObject wmi_HD in collection)
                    {
                        if (wmi_HD["IPAddress"] != null && !showall)
                        {
                            noEmptyAdapters++;
                        }
                    }
                    nis = new NetworkInterface[noEmptyAdapters];
                }

                foreach (ManagementObject wmi_HD in collection)
                {
                    // With showall false, only adapters that have IPAddress set pass this test,
                    // mirroring the count above.
                    if (wmi_HD["IPAddress"] != null || showall)
                    {

                        nis[totalAdapters] = new NetworkInterface();

                        diag = "";
                        nis[totalAdapters].Name = wmi_HD["Caption"]?.ToString() ?? "";


                        // A null list is written into the local diag text instead of being
                        // assigned. diag is reset for each adapter and never returned.
                        if (wmi_HD["DefaultIPGateway"] == null)
                        {
                            diag += String.Format("DefaultIPGateway: {0}", wmi_HD["DefaultIPGateway"]) + "; ";
                        }
                        else
                        {
                            nis[totalAdapters].Gateway = (string[])wmi_HD["DefaultIPGateway"];
                        }


                        if (wmi_HD["DNSServerSearchOrder"] == null)
                        {
                            diag += String.Format("DNSServerSearchOrder: {0}", wmi_HD["DNSServerSearchOrder"]);
                        }
                        else
                        {
                            nis[totalAdapters].Dns = (string[])wmi_HD["DNSServerSearchOrder"];
                        }

                        if (wmi_HD["IPAddress"] == null)
                        {
                            diag += String.Format("IPAddress: {0}", wmi_HD["IPAddress"]) + "; ";
                            String.Format("{0}", wmi_HD["IPAddress"]);
                        }
                        else
                        {
                            nis[totalAdapters].Ip = (String[])wmi_HD["IPAddress"];
                        }

                        if (wmi_HD["IPSubnet"] == null)
                        {
                            diag += String.Format("IPSubnet: {0}", wmi_HD["IPSubnet"]) + "; ";
                        }
                        else
                        {
                            nis[totalAdapters].Mask = (String[])wmi_HD["IPSubnet"];
                        }

                        nis[totalAdapters].DhcpServer = (wmi_HD["DHCPServer"])?.ToString() ?? "";
                        nis[totalAdapters].Mac = (wmi_HD["MACAddress"])?.ToString() ?? "";
                        // The index advances only when this adapter got an Ip, a further slot
                        // exists and showall is false. With three addressed adapters, slots 0, 1
                        // and 2 fill in turn and the index stops at 2.
                        if (nis[totalAdapters].Ip != null)
                            if (nis.Length > totalAdapters + 1 && !showall)
                                totalAdapters++;
                    }
                }

            }
            catch { return ""; }

            // Reached only when the try completed, because the catch has already returned the
            // empty string.
            return JsonSerializer.Serialize(nis);
        }
    }
}
