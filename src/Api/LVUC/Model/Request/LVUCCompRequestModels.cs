/*
 * Request and response shapes for the update, release, sync and computer-record server calls.
 * LVUCCompModel is the richest: GetComputerInfo fills it in place from the environment and from
 * CompInfo collectors, and FileName gives the file it is saved to or read from.
 * CheckUpdateRequestModel and SyncRequestModel fill their version lists in their constructors, so
 * creating one already reads local version data. The other classes are plain property bags.
 */
using System;
using Snitch.Core.Abstractions.Api;
using Snitch.Core.Abstractions.Interface;
using System.Text.Json.Serialization;

namespace Snitch.Api.LVUC.Model.Request
{

    /// <summary>
    /// Snapshot of this computer: identity, hardware and software details as JSON strings produced
    /// by collectors, plus installed component versions. The constructor sets only FileName, and
    /// GetComputerInfo must be called to populate the rest.
    /// </summary>
    public class LVUCCompModel : ISaveToFileAble, IReadFromFileAble
    {
        /// <summary>
        /// Relative file name with a leading backslash, which both the constructor and
        /// GetComputerInfo copy into FileName.
        /// </summary>
        [JsonIgnore]
        public const string FileNameToSave = @"\comp.json";

        /// <summary>
        /// GetComputerInfo never assigns OrgId, ClientId or CompId, so they keep whatever the
        /// caller or a file read gave them.
        /// </summary>
        public int OrgId { get; set; }
        public int ClientId { get; set; }
        public int CompId { get; set; }
        public string Name { get; set; }
        public string DomainName { get; set; }
        public DateTime LastTimeStarted { get; set; }
        /// <summary>
        /// Declared nullable, yet GetComputerInfo always assigns it: JSON or fallback text for a
        /// local connector, an empty string otherwise.
        /// </summary>
        public string? Osversion { get; set; }
        public string NetworkInterfaces { get; set; }
        public string Processor { get; set; }
        public string Ram { get; set; }
        public string DiskSystem { get; set; }
        public string VideoCard { get; set; }
        public string Resolution { get; set; }
        public string SoftInstalled { get; set; }
        public string MotherBoard { get; set; }
        /// <summary>
        /// Only the non-local branch of GetComputerInfo assigns UserList, setting it to an empty
        /// string. The local branch leaves the previous value.
        /// </summary>
        public string UserList { get; set; }
        public string RouteList { get; set; }
        public string Vpnlist { get; set; }
        /// <summary>
        /// Filled for both local and non-local connectors, unlike the other detail fields.
        /// </summary>
        public string HardwareId { get; set; }
        /// <summary>
        /// Typed int here, while most other request models in this file carry PublicId as ulong.
        /// </summary>
        public int PublicId { get; set; }

        /// <summary>
        /// Excluded from JSON because it names where the model is written, not data for the server.
        /// </summary>
        [JsonIgnore]
        public string FileName { get; set; }

        //soft version
        public string ClientVersion { get; set; } 
        /// <summary>
        /// ClientVersion, ServiceVersion and UpdaterVersion are filled only for non-self-contained
        /// installs. Self-contained installs report their versions through SoftResourceInfos
        /// instead.
        /// </summary>
        public string ServiceVersion { get; set; }
        public string UpdaterVersion { get; set; }
        public bool WaitRestart { get; set; }

        /// <summary>
        /// Records which of the two version-reporting forms GetComputerInfo used.
        /// </summary>
        public bool SelfContained { get; set; }
        public bool Is64Bit { get; set; }

        public CompInfo.Classes.Software.SoftResourceInfo[] SoftResourceInfos { get; set; }

        /// <summary>
        /// Fills the model in place. The connector type decides whether the collectors run: for
        /// TypeOfConnector.Local each detail field is read from its CompInfo collector, and for any
        /// other type they are set to empty strings. Only the OS reader has a fallback, so an
        /// exception from any other collector, HardwareId included, reaches the caller.
        /// </summary>
        public void GetComputerInfo(User.Connector.TypeOfConnector typeOfConnector, bool selfContained)
        {
            // Local clock time, not UTC.
            LastTimeStarted = DateTime.Now;
            Name = Environment.MachineName;
            DomainName = Environment.UserDomainName;
            SelfContained = selfContained;
            if (selfContained)
            {
                SoftResourceInfos = CompInfo.Classes.Software.SoftwareVersions.GetSelfContainedCurentVersions();
            }
            else
            {
                // The three component versions are read in one call and each is stored as a
                // string.
                var versions = CompInfo.Classes.Software.SoftwareVersions.GetCurrentVersions();
                ClientVersion = versions.ClientVersion.ToString();
                ServiceVersion = versions.ServiceVersion.ToString();
                UpdaterVersion = versions.UpdaterVersion.ToString();
            }
            Is64Bit = is64Bit;
            HardwareId = CompInfo.Classes.ComputerStatsReceiving.HardwareId.JsonResult;
            if (typeOfConnector == User.Connector.TypeOfConnector.Local)
            {
                try
                {
                    // If the JSON OS reader throws, osinfostatic supplies the value instead.
                    Osversion = CompInfo.Classes.ComputerStatsReceiving.OSInfo.JsonResult;
                }
                catch
                {
                    Osversion = CompInfo.Classes.ComputerStatsReceiving.OSInfo.osinfostatic();
                }
                NetworkInterfaces = CompInfo.Classes.ComputerStatsReceiving.NetworkInterface.JsonResult;
                Processor = CompInfo.Classes.ComputerStatsReceiving.Processor.JsonResult;
                Ram =CompInfo.Classes.ComputerStatsReceiving.RamInfo.JsonResult;
                DiskSystem = CompInfo.Classes.ComputerStatsReceiving.DiskSubsystem.JsonResult;
                VideoCard = CompInfo.Classes.ComputerStatsReceiving.Videocard.JsonResult;
                Resolution = CompInfo.Classes.ComputerStatsReceiving.ScreenResolution.JsonResult;
                SoftInstalled = CompInfo.Classes.ComputerStatsReceiving.SoftList.JsonResult;
                MotherBoard = CompInfo.Classes.ComputerStatsReceiving.Motherboard.JsonResult;
                Vpnlist = CompInfo.Classes.VPNService.VpnInfoModel.JsonResult;
                RouteList = CompInfo.Classes.Routing.IP4Persisted.IP4PersistedRouteTable.JsonResult;
            }
            else
            {
                // Non-local connectors send empty strings rather than nulls for every detail field
                // except HardwareId.
                Osversion = "";
                NetworkInterfaces = "";
                Processor = "";
                Ram = "";
                DiskSystem = "";
                VideoCard = "";
                Resolution = "";
                SoftInstalled = "";
                MotherBoard = "";
                UserList = "";
                Vpnlist = "";
                RouteList = "";
            }

            // Re-applied after filling, so FileName is back to the default name even if a caller
            // had changed it.
            FileName = FileNameToSave;
            // A zero PublicId, which is the default for a new model, becomes 999999999 before
            // sending; any nonzero value is kept.
            if (PublicId == 0) PublicId = 999999999;
        }

        /// <summary>
        /// Checks the pointer size of the running process: 8 bytes means 64-bit. A 32-bit process
        /// on 64-bit Windows therefore reports false.
        /// </summary>
        private static bool is64Bit => System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8;

        /// <summary>
        /// System.Text.Json also runs this public parameterless constructor when reading, so a
        /// deserialised model gets FileName even though FileName is not in the JSON.
        /// </summary>
        public LVUCCompModel()
        {
            FileName = FileNameToSave;
        }
    }

    /// <summary>
    /// Reply shape for the computer record: assigned ids and name, a NeedUpdate flag and an array
    /// of integer file ids.
    /// </summary>
    public class LVUCCompResponseModel
    {
        public int PublicId { get; set; }
        public int CompId { get; set; }
        public string Name { get; set; }
        public bool NeedUpdate { get; set; }

        public int[] IdsFiles { get; set; }
    }

    /// <summary>
    /// Describes a new release with a short branch number, a long release token, name, description
    /// and target bitness.
    /// </summary>
    public class AddReleaseRequestModel : IRequestModel
    {
        public short Branch { get; set; }
        public long ReleaseToken { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Is64Bit { get; set; }
    }

    /// <summary>
    /// Describes one file of a release by name, path, version and short module number, with the
    /// OldCheck flag and OldReleaseID alongside.
    /// </summary>
    public class AddUpdateInfoRequestModel : IRequestModel
    {
        public short ReleaseID { get; set; }
        public bool OldCheck { get; set; }
        public short OldReleaseID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }

        public string Version { get; set; }
        public short Module { get; set; }
    }

    /// <summary>
    /// Batch form of the same data: one release header with an array of UpdateResourceInfo entries,
    /// each adding an integer ID to the file fields.
    /// </summary>
    public class AddUpdateInfosRequestModel : IRequestModel
    {
        public short ReleaseID { get; set; }
        public bool OldCheck { get; set; }
        public short OldReleaseID { get; set; }
        public UpdateResourceInfo[] Files { get; set; }
    }
    public class UpdateResourceInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }
        public short Module { get; set; }
    }
    /// <summary>
    /// Has the same file fields as UpdateResourceInfo except ID, adds FullPath, and is not marked
    /// as a request model.
    /// </summary>
    public class ResourceInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }
        public short Module { get; set; }
        public string FullPath { get; set; }
    }

    /// <summary>
    /// AddUpdateRequestModel, GetInfoUpdateRequestModel and GetUpdateRequestModel each carry only
    /// an int ID.
    /// </summary>
    public class AddUpdateRequestModel : IRequestModel
    {
        public int ID { get; set; }
    }

    /// <summary>
    /// Модель для отправки отчета об ошибке
    /// </summary>
    public class BugReportRequestModel : IRequestModel
    {
        /// <summary>
        /// PublicId
        /// </summary>
        /// <remarks>
        /// PublicId устройства.
        /// </remarks>
        public ulong PublicId { get; set; }
        /// <summary>
        /// Имя машины
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// Локальные интерфейсы
        /// </summary>
        /// <remarks>
        /// Список локальных ip адресов устройства.
        /// </remarks>
        public string[] LocalAddresses { get; set; }
        /// <summary>
        /// Версия ОС
        /// </summary>
        public string OsVersion { get; set; }
        /// <summary>
        /// Ключ выпуска
        /// </summary>
        public long ReleaseToken { get; set; }
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ReportText { get; set; }
    }


    /// <summary>
    /// Carries only a ulong public ID.
    /// </summary>
    public class CheckOrderRequestModel : IRequestModel
    {
        public ulong PublicID { get; set; }
    }

    /// <summary>
    /// Building this model reads local data right away: SoftResourceInfos always gets current
    /// self-contained versions, and UpdateFileInfos is filled only when dop is true.
    /// </summary>
    public class CheckUpdateRequestModel : IRequestModel
    {
        public ulong PublicId { get; set; }

        public CompInfo.Classes.Software.SoftResourceInfo[] SoftResourceInfos { get; set; }
        public CompInfo.Classes.Software.SoftResourceInfo[] UpdateFileInfos { get; set; }

        public CheckUpdateRequestModel(bool dop)
        {
            SoftResourceInfos = CompInfo.Classes.Software.SoftwareVersions.GetSelfContainedCurentVersions();
            if (dop)
            {
                UpdateFileInfos = CompInfo.Classes.Software.SoftwareVersions.GetSelfContainedUpdateVersions();
            }
            else
            {
                // The empty collection expression gives a zero-length array, so a false dop yields
                // an empty list, not null.
                UpdateFileInfos = [];
            }
        }
    }
    /// <summary>
    /// Carries only the device's public ID, with a lower-case "id" in the property name.
    /// </summary>
    public class FailUpdateStatusRequestModel : IRequestModel
    {
        public ulong Publicid { get; set; }
    }


    /// <summary>
    /// Модель для получения версии
    /// </summary>
    public class GetActualVersionRequestModel : IRequestModel
    {
        /// <summary>
        /// Ветвь ПО
        /// </summary>
        /// <remarks>
        /// Ветвь ПО, для которой производится запрос
        /// </remarks>
        public short Branch { get; set; }
        /// <summary>
        /// x64
        /// </summary>
        /// <remarks>
        /// Флаг, указывающий конечная ли платформа 64 битная или нет.
        /// </remarks>
        public bool Is64Bit { get; set; } = false;
    }

    public class GetInfoUpdateRequestModel : IRequestModel
    {
        public int ID { get; set; }
    }

    public class GetUpdateRequestModel : IRequestModel
    {
        public int ID { get; set; }
    }



    /// <summary>
    /// Модель для отправки статистики RdpSession
    /// </summary>
    public class RdpSessionStatRequestModel : IRequestModel
    {
        /// <summary>
        /// Guid сессии
        /// </summary>
        public Guid GuidSession { get; set; }
        /// <summary>
        /// PublicId запрашивающей стороны
        /// </summary>
        public ulong FromPublicID { get; set; }
        /// <summary>
        /// PublicId устройства
        /// </summary>
        public ulong ToPublicID { get; set; }
        /// <summary>
        /// Это клиент
        /// </summary>
        public bool ClientBool { get; set; }
        /// <summary>
        /// Продолжительность сессии
        /// </summary>
        public TimeSpan SessionDuration { get; set; }
        /// <summary>
        /// Версия ПО
        /// </summary>
        public string AppVersion { get; set; }
        /// <summary>
        /// Ключ релиза
        /// </summary>
        public long ReleaseToken { get; set; }

        //ViewerPart
        /// <summary>
        /// MinShakal
        /// </summary>
        public int MinShakal { get; set; }
        /// <summary>
        /// MaxShakal
        /// </summary>
        public int MaxShakal { get; set; }
        /// <summary>
        /// AvrgShakal
        /// </summary>
        public double AvrgShakal { get; set; }

        //ClientPart
        /// <summary>
        /// HeartDelay
        /// </summary>
        public int HeartDelay { get; set; }

        //ViewerAndClientCommonPart
        /// <summary>
        /// TurnTime
        /// </summary>
        public TimeSpan TurnTime { get; set; }

        /// <summary>
        /// Время подключения
        /// </summary>
        public TimeSpan ConnectTime { get; set; }

        /// <summary>
        /// ShowTime
        /// </summary>
        public TimeSpan ShowTime { get; set; }

        #region Module Stats
        /// <summary>
        /// Общая статистика по ViewerSession
        /// </summary>
        public Core.Stat.ViewerSessionStat GeneralViewerStat { get; set; }

        /// <summary>
        /// Статистика по каждому отдельному ViewerSession
        /// </summary>
        public Core.Stat.ViewerSessionStat[] ViewerStats { get; set; }


        /// <summary>
        /// Общая статистика по ShareSession
        /// </summary>
        public Core.Stat.ShareSessionStat GeneralShareStat { get; set; }

        /// <summary>
        /// Статистика по каждому отдельному ShareSession
        /// </summary>
        public Core.Stat.ShareSessionStat[] ShareStats { get; set; }

        #endregion
    }

    /// <summary>
    /// Модель для отправки информации об устройствах для синхронизации
    /// </summary>
    public class SyncRequestModel : IRequestModel
    {
        /// <summary>
        /// PublicId
        /// </summary>
        /// <remarks>
        /// PublicId устройства.
        /// </remarks>
        public ulong PublicId { get; set; }
        /// <summary>
        /// Имя машины
        /// </summary>
        /// <remarks>
        /// Имя машины. "Environment.MachineName"
        /// </remarks>
        public string Name { get; set; }
        /// <summary>
        /// Домен машины
        /// </summary>
        /// <remarks>
        /// Домен машины. "Environment.UserDomainName"
        /// </remarks>
        public string Domain { get; set; }
        /// <summary>
        /// Force
        /// </summary>
        public bool Force { get; set; }
        /// <summary>
        /// Start
        /// </summary>
        public bool Start { get; set; }

        /// <summary>
        /// Ветвь ПО
        /// </summary>
        /// <remarks>
        /// Ветвь ПО, для которой производится запрос
        /// </remarks>
        public short Branch { get; set; }
        /// <summary>
        /// Ключ выпуска
        /// </summary>
        /// <remarks>
        /// Ключ выпуска.
        /// </remarks>
        public long ReleaseToken { get; set; }
        /// <summary>
        /// ToUpdate
        /// </summary>
        public bool ToUpdate { get; set; }
        /// <summary>
        /// Restored
        /// </summary>
        /// <remarks>
        /// Восстановлено
        /// </remarks>
        public bool Restored { get; set; }
        /// <summary>
        /// x64
        /// </summary>
        /// <remarks>
        /// Флаг, указывающий конечная ли платформа 64 битная или нет.
        /// </remarks>
        public bool Is64Bit { get; set; }
        /// <summary>
        /// Версия ОС
        /// </summary>
        /// <remarks>
        /// "Environment.OSVersion.VersionString"
        /// </remarks>
        public string OsVersion { get; set; }
        /// <summary>
        /// Сведения о версиях файлов.
        /// </summary>
        public CompInfo.Classes.Software.SoftResourceInfo[] SoftResourceInfos { get; set; }

        /// <summary>
        /// Fills machine name, domain, OS version string and bitness at construction. With info set
        /// to true it also reads current component versions; otherwise it sends an empty array.
        /// PublicId, Branch, ReleaseToken and the boolean flags stay at their defaults until the
        /// caller sets them.
        /// </summary>
        public SyncRequestModel(bool info)
        {
            Name = Environment.MachineName;
            Domain = Environment.UserDomainName;
            OsVersion = Environment.OSVersion.VersionString;
            // Bitness comes from Wizard.Win32.Win32Interop here, not from the pointer-size check
            // that LVUCCompModel uses.
            Is64Bit = Wizard.Win32.Win32Interop.Is64Bit;
            if (info)
            {
                SoftResourceInfos = CompInfo.Classes.Software.SoftwareVersions.GetSelfContainedCurentVersions();
            }
            else
            {
                SoftResourceInfos = [];
            }
        }
    }
}
