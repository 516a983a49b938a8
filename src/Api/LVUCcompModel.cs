/*
 * Describes this computer for the LVUC side. GetComputerInfo fills the model from the running
 * environment: start time, machine and domain name, OS and process bitness, a hardware id and an
 * OS description. It does not touch CompId, ReleaseToken or WaitRestart.
 */
using System.Text.Json.Serialization;
using Snitch.Api.CompInfo.Classes.ComputerStatsReceiving;
using Snitch.Api.CompInfo.Classes.Software;
namespace Snitch.Api
{
    public class LVUCcompModel
    {
        [JsonIgnore]
        public const string FileName = @"\LVUCcomp.json";
        public int CompId { get; set; }
        public int PublicId { get; set; }
        public string Name { get; set; }
        public string DomainName { get; set; }
        public DateTime LastTimeStarted { get; set; }
        public string OSVersion { get; set; }
        public bool OsIs64Bit { get; set; }
        public bool SofIs64Bit { get; set; }
        public bool SelfContained { get; set; }
        public DateTime ReleaseToken { get; set; }
        public string HardwareId { get; set; }
        public bool WaitRestart { get; set; }
     
        public SoftResourceInfo[] SoftResourceInfos { get; set; }
        public void GetComputerInfo(bool selfContained)
        {
            LastTimeStarted = DateTime.Now;
            Name = Environment.MachineName;
            DomainName = Environment.UserDomainName;
            this.SelfContained = selfContained;

            // Software versions are gathered only for self-contained runs. Otherwise
            // SoftResourceInfos keeps whatever it held, which is null on a fresh object.
            if (selfContained)
            {
                SoftResourceInfos = SoftwareVersions.GetSelfContainedCurentVersions();
            }
            
            OsIs64Bit = Environment.Is64BitOperatingSystem;
            SofIs64Bit = Environment.Is64BitProcess;
            HardwareId = Snitch.Api.CompInfo.Classes.ComputerStatsReceiving.HardwareId.JsonResult;
            OSVersion = OSInfo.osinfostatic();
            
            // Zero means no public id has been set yet, so the fixed value 999999999 is put in its
            // place. Any non-zero id is kept.
            if (PublicId == 0)
            {
                PublicId = 999999999;
                
            }
        }
    }
}
