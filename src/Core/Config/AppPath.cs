namespace Snitch.Core.Config;

/// <summary>
/// شامل مسیرهای تمامی فایل های مورد استفاده در برنامه
/// </summary>
public static class AppPath
{
    public static string ServiceName { get; } = "LiteViewerService";
    public static string ClientName { get; } = "LiteViewer";
    public static string LVRDPName { get; } = "LVRDP";

    /// <summary>
    /// Install root under Program Files; every Main Path entry builds on it. Paths are joined with
    /// backslashes, so they assume Windows.
    /// </summary>
    public static string LiteViewerPath { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                                                   "\\LiteViewer";

    /// <summary>
    /// Static initializers run in textual order, so each path must come after the ones it
    /// concatenates. If one moves above its base, it would read null and yield a rootless path.
    /// </summary>
    public static string LVRDPPath { get; } = LiteViewerPath + "\\" + LVRDPName + ".exe";
    public static string ClientPath { get; } = LiteViewerPath + "\\" + ClientName + ".exe";
    public static string ServicePath { get; } = LiteViewerPath + "\\" + ServiceName + ".exe";
    public static string ReleaseTokenPath { get; } = LiteViewerPath + "\\ReleaseToken.json";

    #region Main Path

    /// <summary>
    /// Machine-wide config beside the binaries. The Default folder below holds the default copies
    /// of the service and LVRDP config files.
    /// </summary>
    public static string MainConfigPath { get; } = LiteViewerPath + "\\Config";
    public static string ServiceConfigFilePath { get; } = MainConfigPath + "\\ServiceConfig.json";
    public static string LVRDPConfigFilePath { get; } = MainConfigPath + "\\LVRDPConfig.json";
    public static string UpdateStatusFilePath { get; } = MainConfigPath + "\\UpdateStatus.json";
    public static string ConnectionStringPath { get; } = MainConfigPath + "\\Ass.json";
    public static string TaskListFilePath { get; } = MainConfigPath + "\\TaskList.json";

    public static string MainLogsPath { get; } = LiteViewerPath + "\\Logs";
    public static string ForemanLogsPath { get; } = MainLogsPath + "\\Foreman";
    public static string LVRDPLogsPath { get; } = MainLogsPath + "\\LVRDP";
    public static string ServiceLogsPath { get; } = MainLogsPath + "\\Service";

    public static string DefaultMainConfigPath { get; } = MainConfigPath + "\\Default";

    public static string DefaultServiceConfigFilePath { get; } =
        DefaultMainConfigPath + "\\DefaultServiceConfig.json";

    public static string DefaultLVRDPConfigFilePath { get; } = DefaultMainConfigPath + "\\DefaultLVRDPConfig.json";
    public static string MainTempDirectoryPath { get; } = LiteViewerPath + "\\" + "Temp";

    #endregion

    #region Local Path

    /// <summary>
    /// Per-user folder under Local AppData, so each Windows account keeps its own client config, ID
    /// list, logs and screenshots.
    /// </summary>
    public static string LocalAppLiteViewerPath { get; } =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
        "\\LiteViewer";

    public static string LocalTempPath { get; } = LocalAppLiteViewerPath + "\\" + "Temp";

    public static string LocalConfigPath { get; } = LocalAppLiteViewerPath + "\\Config";
    public static string ClientConfigFilePath { get; } = LocalConfigPath + "\\ClientConfig.json";
    public static string DefaultLocalConfigsPath { get; } = LocalConfigPath + "\\" + "Default";
    public static string DefaultClientConfigFilePath { get; } = DefaultLocalConfigsPath + "\\DefaultClientConfig.json";
    public static string PersonFilePath { get; } = LocalConfigPath + "\\Person.json";
    public static string LastIdListFilePath { get; } = LocalConfigPath + "\\LastIdList.json";

    public static string LocalLogsPath { get; } = LocalAppLiteViewerPath + "\\Logs";
    public static string ClientLogsPath { get; } = LocalLogsPath + "\\Client";
    /// <summary>
    /// Quantum logs sit inside the client logs folder, not beside it.
    /// </summary>
    public static string QuantumLogsPath { get; } = ClientLogsPath + "\\Quantum";

    public static string LocalScreenShotsPath { get; } = LocalAppLiteViewerPath + "\\ScreenShots";

    #endregion
    
    /// <summary>
    /// ProgramData folder shared by all users; holds shared screenshots and the local connect
    /// options.
    /// </summary>
    public static string CommonAppLiteViewerPath { get; } =
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
        "\\LiteViewer";

    public static string ScreenShotsPath { get; } = CommonAppLiteViewerPath + "\\" + "ScreenShots";

    public static string LocalConnectOptionsFilePath { get;  } = CommonAppLiteViewerPath + "\\LocalConnectOptions.json";



    /// <summary>
    /// Public Documents folder shared by all users; holds SPID, downloads and the client options
    /// written by ConfigMaster.
    /// </summary>
    public static string CommonDocumentsLiteViewerPath { get; } =
        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +
        "\\LiteViewer";

    public static string SPIDPath { get; } = CommonDocumentsLiteViewerPath + "\\SPID.json";
    public static string DownloadPath { get; } = CommonDocumentsLiteViewerPath + "\\DownLoad";

    /// <summary>
    /// Resolved once, on first use of AppPath, for the account running this process.
    /// </summary>
    public static string CurrentUserProfileDirectoryPath { get; } =
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    public static string CurrentUserDesktopPath { get; } =
        Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
}
