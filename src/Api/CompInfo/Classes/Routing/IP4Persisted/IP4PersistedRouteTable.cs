/*
 * Reads the persistent IPv4 routes from the WMI class Win32_IP4PersistedRouteTable and exposes
 * them as a JSON array through the static JsonResult property. GetPersistedRouteTable copies each
 * WMI object into an IP4PersistedRouteEntry, and GetRouteTableJson serializes that list, returning
 * an empty string on any failure.
 */
using System.Collections.Generic;
using System.Management;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.Routing.IP4Persisted
{
    public class IP4PersistedRouteTable
    {
        /// <summary>
        /// Get persistent route table
        /// </summary>
        static List<IP4PersistedRouteEntry> GetPersistedRouteTable()
        {
            List<IP4PersistedRouteEntry> routes = new List<IP4PersistedRouteEntry>();

            using var search = new ManagementObjectSearcher(@"SELECT * FROM Win32_IP4PersistedRouteTable");
            using var managmentObjects = search.Get();

            foreach (var item in managmentObjects)
            {
                // Each property is read with ToString, so a null WMI value throws.
                // GetRouteTableJson catches that and reports the whole table as an empty string.
                routes.Add(new IP4PersistedRouteEntry
                {
                    Caption = item["Caption"].ToString(),
                    Description = item["Description"].ToString(),
                    Destination = item["Destination"].ToString(),
                    Mask = item["Mask"].ToString(),
                    Metric1 = item["Metric1"].ToString(),
                    Name = item["Name"].ToString(),
                    NextHop = item["NextHop"].ToString(),
                });
            }

            return routes;
        }

        public static string JsonResult
        {
            // Blocks on Result. The async method contains no await, so it has already finished by
            // the time it returns.
            get { return GetRouteTableJson().Result; }
        }

        /// <summary>
        /// Get persistent route table in Json
        /// </summary>
        static async Task<string> GetRouteTableJson()
        {
            string data = "";

            try
            {
                data = JsonSerializer.Serialize(GetPersistedRouteTable());
            }
            catch { }

            return data;
        }
    }
}
