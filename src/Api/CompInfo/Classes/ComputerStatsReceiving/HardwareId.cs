using System.Management;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class HardwareId
    {
        public string UUID { get; set; }
        public string IdentifyingNumber { get; set; }

        public static string JsonResult
        {
            get
            {
                return hardwareidinfo().Result;
            }
        }

        private async static Task<string> hardwareidinfo()
        {
            string result = "";
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                using ManagementObjectCollection collection = st.Get();
                HardwareId[] ids = new HardwareId[collection.Count];
                int hwid = 0;
                foreach (ManagementObject wmi_HW in collection)
                {
                    ids[hwid] = new HardwareId();
                    ids[hwid].UUID = (wmi_HW["UUID"])?.ToString() ?? "";
                    ids[hwid].IdentifyingNumber = (wmi_HW["IdentifyingNumber"])?.ToString() ?? "";
                    hwid++;
                }
                result = JsonSerializer.Serialize(ids);
            }
            catch { }
            return result;
        }
    }
}
