// Stand-in for DeviceId.Windows and DeviceId.Windows.Wmi (not served): OnWindows and the
// components for the processor id, the motherboard serial number, the system drive's serial number
// and the system UUID, read through WMI (the System.Management stand-in) and added to the served
// DeviceIdBuilder. The stand-ins make this host a Windows one, so OnWindows always applies.
using System.Management;
using DeviceId.Components;

namespace DeviceId.Windows.Wmi
{
    public class WindowsDeviceIdBuilder
    {
        private readonly DeviceIdBuilder _baseBuilder;

        public WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
        {
            _baseBuilder = baseBuilder;
        }

        public WindowsDeviceIdBuilder AddComponent(string name, IDeviceIdComponent component)
        {
            _baseBuilder.AddComponent(name, component);
            return this;
        }
    }

    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilderConfiguration)
        {
            windowsBuilderConfiguration(new WindowsDeviceIdBuilder(builder));
            return builder;
        }

        public static WindowsDeviceIdBuilder AddProcessorId(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new DeviceIdComponent(() => Values("Win32_Processor", "ProcessorId")));
        }

        public static WindowsDeviceIdBuilder AddMotherboardSerialNumber(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(() => Values("Win32_BaseBoard", "SerialNumber")));
        }

        public static WindowsDeviceIdBuilder AddSystemUuid(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemUUID", new DeviceIdComponent(() => Values("Win32_ComputerSystemProduct", "UUID")));
        }

        /// <summary>The serial number of the disk drive that holds the operating system's drive.</summary>
        public static WindowsDeviceIdBuilder AddSystemDriveSerialNumber(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemDriveSerialNumber", new DeviceIdComponent(() =>
            {
                var systemDrive = Values("Win32_OperatingSystem", "SystemDrive");
                foreach (ManagementObject disk in new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive").Get())
                {
                    var drives = disk.GetRelated("Win32_DiskPartition").Cast<ManagementObject>()
                        .SelectMany(p => p.GetRelated("Win32_LogicalDisk")).Select(l => l["Name"]?.ToString());
                    if (drives.Contains(systemDrive))
                    {
                        return disk["SerialNumber"]?.ToString();
                    }
                }
                return null;
            }));
        }

        private static string Values(string className, string propertyName)
        {
            var instances = new ManagementObjectSearcher("SELECT " + propertyName + " FROM " + className).Get();
            return string.Join(",", instances.Select(x => x[propertyName]?.ToString()));
        }
    }
}
