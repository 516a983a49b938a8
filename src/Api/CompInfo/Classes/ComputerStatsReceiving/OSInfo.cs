/*
 * Returns the operating system caption and version from Win32_OperatingSystem as a JSON array of
 * OSInfo records. Two methods run the same query. osinfo runs it on the thread pool behind the
 * blocking JsonResult property, and osinfostatic runs it directly on the caller's thread. Both
 * start from DefaultValue, a one-element JSON array.
 */
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class OSInfo
    {
        private const string DefaultValue = @"[{""Name"":""Unckown"",""Version"":""Unckown""}]";

        public string Name { get; set; }
        public string Version { get; set; }

        [JsonIgnore]
        public static string JsonResult
        { 
            get 
            {
                // Result blocks the caller until the pool task finishes. An exception inside the
                // lambda is not caught and reaches the caller wrapped in an AggregateException.
                return osinfo().Result;
            }
        }
        private async static Task<string> osinfo() 
        {
            string inf = DefaultValue;
            await Task.Run(() =>
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                using ManagementObjectCollection collection = st.Get();
                OSInfo[] os = new OSInfo[collection.Count];
                int osid = 0;
                foreach (ManagementObject wmi_OS in collection)
                {
                    os[osid] = new OSInfo();
                    os[osid].Name = (wmi_OS["Caption"])?.ToString() ?? "";
                    os[osid].Version = (wmi_OS["Version"])?.ToString() ?? "";
                    osid++;
                }
                // The lambda assigns the captured inf, and awaiting Task.Run before the return
                // makes that write visible to the return below.
                inf = JsonSerializer.Serialize(os);
            });

            return inf;
        }

        public static string osinfostatic() 
        {
            // Unlike osinfo, this method swallows failures, so callers get DefaultValue instead of
            // an exception.
            string inf = DefaultValue;
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                using ManagementObjectCollection collection = st.Get();
                OSInfo[] os = new OSInfo[collection.Count];
                int osid = 0;
                foreach (ManagementObject wmi_OS in collection)
                {
                    os[osid] = new OSInfo();
                    os[osid].Name = (wmi_OS["Caption"])?.ToString() ?? "";
                    os[osid].Version = (wmi_OS["Version"])?.ToString() ?? "";
                    osid++;
                }
                inf = JsonSerializer.Serialize(os);
            } catch { }
            return inf;
        }
    }
}
