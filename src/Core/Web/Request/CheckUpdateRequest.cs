using Snitch.Api.CompInfo.Classes.Software;
using Snitch.Core.Abstractions;
using System;
using System.Runtime.InteropServices;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class CheckUpdateRequest : IRequestData {
        public bool SelfContained { get; set; }       
        public string ClientVersion { get; set; }
        public string ServiceVersion { get; set; }
        public string UpdaterVersion { get; set; }        
        public bool Is64Bit { get; set; }
        public bool TestUpdate { get; set; }
        public DateTime LastTimeCheck { get; set; }
        public int CompId { get; set; }
        public string HardwareId { get; set; }
        public int PublicId { get; set; }
        public SoftResourceInfo[]? SoftResourceInfos { get; set; }
        public SoftResourceInfo[]? UpdateFileInfos { get; set; }
        /// <summary>
        /// Builds an update check from the local install. Only the self-contained path fills
        /// SoftResourceInfos. Only the other path fills the three version strings.
        /// </summary>
        public CheckUpdateRequest(int compId, int publicId, string hardwareId, bool selfContained, bool dop) {
            CompId = compId;
            PublicId = publicId;
            HardwareId = hardwareId;
            SelfContained = selfContained;

            // Local time, not UTC, so the value depends on the machine's time zone.
            LastTimeCheck = DateTime.Now;

            // This reports the bitness of the running process, which can be 32-bit on a 64-bit OS.
            Is64Bit = is64Bit;

            // The early return leaves ClientVersion, ServiceVersion and UpdaterVersion null for
            // self-contained installs.
            if (selfContained) {
                SoftResourceInfos = SoftwareVersions.GetSelfContainedCurentVersions();

                // UpdateFileInfos is filled only when both selfContained and dop are true;
                // otherwise it stays null.
                if (dop) {
                    UpdateFileInfos = SoftwareVersions.GetSelfContainedUpdateVersions();
                }
                return;
            }


            var ver = SoftwareVersions.GetCurrentVersions();

            ClientVersion = ver.ClientVersion.ToString();
            ServiceVersion = ver.ServiceVersion.ToString();
            UpdaterVersion = ver.UpdaterVersion.ToString();
        }

        /// <summary>
        /// Pointer size is 8 bytes in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        private static bool is64Bit => Marshal.SizeOf(typeof(IntPtr)) == 8;
    }
}
