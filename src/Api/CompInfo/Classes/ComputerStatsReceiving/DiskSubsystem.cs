/*
 * Builds a JSON array describing each physical disk that WMI reports, nested down to its
 * partitions and the logical disks on each partition. DiskSystem walks Win32_DiskDrive, follows
 * GetRelated to Win32_DiskPartition and then to Win32_LogicalDisk, and fills the three nested
 * classes below. System.Text.Json then serializes those classes using their property names as
 * written. JsonResult is the entry point and blocks until the work is done. An exception anywhere
 * in the walk yields an empty string rather than partial JSON.
 */
using DeviceId;
using System;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Threading.Tasks;
using static Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.DiskSubsystem.DiskDrive;
using static System.Net.Mime.MediaTypeNames;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class DiskSubsystem
    {

        /// <summary>
        /// One physical drive, with Size in GiB. DiskSystem never sets FirmwareRevision, so it
        /// serializes as null.
        /// </summary>
        public class DiskDrive
        {
            public string Name { get; set; }           
            public string InterfaceType { get; set; }
            public string Manufacturer { get; set; }
            public string Model { get; set; }
            public string SerialNumber { get; set; }
            public string FirmwareRevision { get; set; }
            public double Size { get; set; }           
            public Partition[] Partitions { get; set; }
        }

        public class Partition
        {
            public string Name { get; set; }
            public double Size { get; set; }
            /// <summary>
            /// No naming policy is applied, so this serializes under the lowercase key
            /// logicalDisks.
            /// </summary>
            public LogicalDisk[] logicalDisks { get; set; }
        }
      
        public class LogicalDisk
        {
            public string Name { get; set; }
            public double Size { get; set; }
        }

        public static string JsonResult
        {
            get 
            {
                // DiskSystem contains no await, so it runs to completion synchronously and Result
                // returns at once.
                return DiskSystem().Result;
            }
        }

        private async static Task<string> DiskSystem() 
        {
            string result = "";
            try
            {
                using ManagementObjectSearcher st = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                using ManagementObjectCollection collection = st.Get();
                // Each array is sized from its WMI count before filling and is filled by a running
                // index. Each slot therefore holds one enumerated object.
                DiskDrive[] disks = new DiskDrive[collection.Count];
                int diskid = 0;
                foreach (ManagementObject wmi_HD in collection)
                {
                    disks[diskid] = new DiskDrive();
                    disks[diskid].Name = (wmi_HD["DeviceID"])?.ToString() ?? "";                   
                    disks[diskid].Model = (wmi_HD["Model"])?.ToString() ?? "";
                    disks[diskid].InterfaceType = (wmi_HD["InterfaceType"])?.ToString() ?? "";
                    disks[diskid].Manufacturer = (wmi_HD["Manufacturer"])?.ToString() ?? "";
                    disks[diskid].SerialNumber = (wmi_HD["SerialNumber"])?.ToString() ?? "";
                    // Converts bytes to GiB with two decimals: 500107862016 / 1024 / 1024 / 1024
                    // gives 465.76. A missing Size converts to 0.
                    disks[diskid].Size = Math.Round(Convert.ToDouble(wmi_HD["Size"]) / 1024 / 1024 / 1024, 2);
                    using ManagementObjectSearcher deviceInfo = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDisk ");

                    using ManagementObjectCollection partitions = wmi_HD.GetRelated("Win32_DiskPartition");                    
                    disks[diskid].Partitions = new Partition[partitions.Count];
                    int partitionid = 0;

                    // GetRelated follows WMI associations, first from the drive to its partitions
                    // and below from each partition to the logical disks on it.
                    foreach (ManagementObject patition in partitions)
                    {
                        disks[diskid].Partitions[partitionid] = new Partition();                        
                        disks[diskid].Partitions[partitionid].Name = (patition["Name"])?.ToString() ?? "";
                        disks[diskid].Partitions[partitionid].Size = Math.Round(Convert.ToDouble(patition["Size"]) / 1024 / 1024 / 1024, 2);

                        using ManagementObjectCollection logicdisks = patition.GetRelated("Win32_LogicalDisk");
                        disks[diskid].Partitions[partitionid].logicalDisks = new LogicalDisk[logicdisks.Count];
                        int logicdiskid = 0;

                        foreach (var logicdisk in logicdisks)
                        {
                            disks[diskid].Partitions[partitionid].logicalDisks[logicdiskid] = new LogicalDisk();
                            disks[diskid].Partitions[partitionid].logicalDisks[logicdiskid].Name = (logicdisk["Name"])?.ToString() ?? "";
                            disks[diskid].Partitions[partitionid].logicalDisks[logicdiskid].Size = Math.Round(Convert.ToDouble(logicdisk["Size"]) / 1024 / 1024 / 1024, 2);
                            logicdiskid++;

                        }
                        partitionid++;
                    }
                    diskid++;
                }

                // Reached only if every drive was read. On any failure the catch discards the
                // whole result and the empty string is returned.
                result = JsonSerializer.Serialize(disks);

            } catch { }
            return result;
        }
    }
}
