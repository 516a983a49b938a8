/*
 * Sums the capacity of all Win32_PhysicalMemory modules and returns it as plain text such as "16
 * Гб", not JSON. On failure it returns "Uncknown".
 */
using System;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class RamInfo
    {
        public static string JsonResult 
        {
            get 
            {
                return raminfo().Result;
            }
        }

        private async static Task<string> raminfo() 
        {
            string result = "Uncknown";
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory");
                using ManagementObjectCollection collection = st.Get();
                double memsize = 0;
                foreach (ManagementObject wmi_HD in collection)
                {
                    // Each module is converted to GiB and rounded before summing. For example, two
                    // 8589934592-byte modules give 8 + 8 = 16.
                    memsize += Math.Round(Convert.ToDouble(wmi_HD["Capacity"]) / 1024 / 1024 / 1024, 2);
                    result += "BankLabel: " + (wmi_HD["BankLabel"])?.ToString() + ", Value: " + (Math.Round(Convert.ToDouble(wmi_HD["Capacity"]) / 1024 / 1024 / 1024, 2).ToString()) + ", Speed: " + (wmi_HD["Speed"])?.ToString();
                }
                // This assignment replaces the per-module text appended in the loop, so only the
                // total is returned. double.ToString uses the current culture's decimal separator.
                result = memsize.ToString() + " Гб";
            }
            catch { result = "Uncknown"; }

            return result;

            
        }
    }
}
