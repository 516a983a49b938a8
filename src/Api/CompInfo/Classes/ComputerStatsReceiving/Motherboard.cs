/*
 * Reads each Win32_BaseBoard entry from WMI into a Motherboard record and returns the records as a
 * JSON array. The WMI Product value is stored as Model. If the query itself fails, the method
 * returns an empty string.
 */
using System.Management;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class Motherboard
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }

        [JsonIgnore]
        public static string JsonResult 
        {
            get 
            {
                // Blocks on the task. motherboatdtoJson has no await, so it completes
                // synchronously.
                return motherboatdtoJson().Result;
            }
        }
        private async static Task<string> motherboatdtoJson() 
        {
            string result = "";
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
                using ManagementObjectCollection moc = searcher.Get();
                Motherboard[] hws = new Motherboard[moc.Count];
                int cntr = 0;
                foreach (ManagementObject wmi_HD in moc)
                {
                    hws[cntr] = new Motherboard();

                    // A null property value makes ToString throw. The per-property catch then
                    // leaves only that field null, and the other two fields are still read.
                    try { hws[cntr].Manufacturer = wmi_HD.GetPropertyValue("Manufacturer").ToString() ?? ""; }
                    catch { }

                    try { hws[cntr].Model = wmi_HD.GetPropertyValue("Product").ToString() ?? ""; }
                    catch { }

                    try { hws[cntr].SerialNumber = wmi_HD.GetPropertyValue("SerialNumber").ToString() ?? ""; }
                    catch { }

                    cntr++;
                }
                result = JsonSerializer.Serialize(hws);
            }
            catch { }            
            return result;
        }

    }
}
