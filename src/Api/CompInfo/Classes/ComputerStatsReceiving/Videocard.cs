using System.Management;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class Videocard
    {
        public string Name { get; set; }
        public double AdapterRAM { get; set; }
        public string DriverVersion { get; set; }

        public static string JsonResult
        {
            get
            {
                return videocardinfo().Result;
            }
        }

        private async static Task<string> videocardinfo()
        {
            string result = "";
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController");
                using ManagementObjectCollection collection = st.Get();
                Videocard[] cards = new Videocard[collection.Count];
                int cardid = 0;
                foreach (ManagementObject wmi_VC in collection)
                {
                    cards[cardid] = new Videocard();
                    cards[cardid].Name = (wmi_VC["Name"])?.ToString() ?? "";
                    cards[cardid].AdapterRAM = Math.Round(Convert.ToDouble(wmi_VC["AdapterRAM"]) / 1024 / 1024, 2);
                    cards[cardid].DriverVersion = (wmi_VC["DriverVersion"])?.ToString() ?? "";
                    cardid++;
                }
                result = JsonSerializer.Serialize(cards);
            }
            catch { }
            return result;
        }
    }
}
