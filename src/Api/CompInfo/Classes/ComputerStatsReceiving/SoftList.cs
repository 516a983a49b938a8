using System.Management;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class SoftList
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Vendor { get; set; }

        public static string JsonResult
        {
            get
            {
                return softinfo().Result;
            }
        }

        private async static Task<string> softinfo()
        {
            string result = "";
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Product");
                using ManagementObjectCollection collection = st.Get();
                SoftList[] soft = new SoftList[collection.Count];
                int softid = 0;
                foreach (ManagementObject wmi_SW in collection)
                {
                    soft[softid] = new SoftList();
                    soft[softid].Name = (wmi_SW["Name"])?.ToString() ?? "";
                    soft[softid].Version = (wmi_SW["Version"])?.ToString() ?? "";
                    soft[softid].Vendor = (wmi_SW["Vendor"])?.ToString() ?? "";
                    softid++;
                }
                result = JsonSerializer.Serialize(soft);
            }
            catch { }
            return result;
        }
    }
}
