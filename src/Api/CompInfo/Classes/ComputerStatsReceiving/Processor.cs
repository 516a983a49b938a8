/*
 * Lists each Win32_Processor entry as JSON with its name, core count and processor id. If the
 * query or serialization throws, it falls back to DefaltValue.
 */
using System;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class Processor
    {
        private const string DefaltValue = @"[{""Name"":""ucknown"",""ProcessorId"":""ucknown"",""NumberOfCores"":1}]";
        public string Name { get; set; }
        public int NumberOfCores { get; set; }

        public string ProcessorId { get; set; }

        public static string JsonResult
        { 
            get
            {
                return procinfo().Result;
            }
        }

        private async static Task<string> procinfo()
        {
            // Kept only when something throws. An empty WMI collection still serializes, to [].
            string result = DefaltValue;
            try
            {
                using var cpuProps = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                using var collection = cpuProps.Get();
                Processor[] processors = new Processor[collection.Count];
                int cpuid = 0;
                foreach (ManagementObject obj in collection)
                {
                    processors[cpuid] = new Processor();
                    processors[cpuid].Name = obj["Name"]?.ToString() ?? "";                    
                    // Convert.ToInt32 turns a missing NumberOfCores into 0 rather than throwing.
                    processors[cpuid].NumberOfCores = Convert.ToInt32(obj["NumberOfCores"]);
                    processors[cpuid].ProcessorId = obj["ProcessorId"]?.ToString() ?? "";
                    cpuid++;
                }
                result = JsonSerializer.Serialize(processors);

            } catch { }
            return result;
        }
    }
}
