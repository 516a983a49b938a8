/*
 * Builds a device identifier from the processor ID, motherboard serial, system drive serial and
 * system UUID using the DeviceId library. If that throws, it falls back to a random GUID kept
 * under the current user's registry, so the value stays the same across runs.
 */
using System;
using DeviceId;
using DeviceId.Windows.Wmi;
using Microsoft.Win32;

namespace Snitch.Api.IdApi
{
    public class UniqueId
    {
        public static string GetMyUniqueId()
        {
            try
            {
                return new DeviceIdBuilder()
                    .OnWindows(windows => windows
                        .AddProcessorId()
                        .AddMotherboardSerialNumber()
                        .AddSystemDriveSerialNumber()
                        .AddSystemUuid()
                        )
                    .ToString();
            }
            catch (Exception)
            {
                using var softw = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                RegistryKey k = softw.OpenSubKey("LiteViewer", true);
                // A new GUID is written only when the LiteViewer key is missing, and an existing
                // key is read as it is.
                if (k == null)
                {
                    k = softw.CreateSubKey("LiteViewer", true);
                    // The registry stores the Guid as its string form, which the string cast below
                    // reads back.
                    k.SetValue("GUID", Guid.NewGuid());
                }
                string GUID = (string)k.GetValue("GUID");
                k.Close();
                return GUID;
            }

        }
    }
}
