using Newtonsoft.Json;
using Snitch.Client.Options;
using Snitch.Core.NFile;

namespace Snitch.Core.Config;

public class ConfigMaster
{
    #region Client Options

    /// <summary>
    /// When the read yields null, defaults are written to disk first. CheckDefault then runs on
    /// loaded and fresh options alike.
    /// </summary>
    public static ClientOptions GetClientOptions()
    {
        var options = FileMaster.OpenSecureFile<ClientOptions>(AppPath.CommonDocumentsLiteViewerPath + "\\ClientOptions.json");

        if (options == null)
        {
            options = ClientOptions.GetDefault();
            SaveClientOptions(options);
        }

        // The result of CheckDefault is returned but not saved back here.
        options = ClientOptions.CheckDefault(options);

        return options;
    }

    public static void SaveClientOptions(ClientOptions Options)
    {
        // Creates the shared folder first, since SaveSecureFile is given only a file path.
        if (!Directory.Exists(AppPath.CommonDocumentsLiteViewerPath))
        {
            Directory.CreateDirectory(AppPath.CommonDocumentsLiteViewerPath);
        }

        FileMaster.SaveSecureFile(Options, AppPath.CommonDocumentsLiteViewerPath + "\\ClientOptions.json");
    }
    #endregion
    
    #region Local Connect Options

    /// <summary>
    /// The port is used only when no file exists yet; an existing file keeps its stored value.
    /// </summary>
    public static LocalConnectOptions GetLocalConnectOptions(int workerLocalServerPort)
    {
        var localConnectOptions = FileMaster.OpenSecureFile<LocalConnectOptions>(AppPath.LocalConnectOptionsFilePath);

        if (localConnectOptions == null)
        {
            localConnectOptions = LocalConnectOptions.GetDefault(workerLocalServerPort);
            SaveLocalConnectOptions(localConnectOptions);
        }

        return localConnectOptions;
    }

    public static void SaveLocalConnectOptions(LocalConnectOptions Options)
    {
        if (!Directory.Exists(AppPath.CommonAppLiteViewerPath))
        {
            Directory.CreateDirectory(AppPath.CommonAppLiteViewerPath);
        }

        FileMaster.SaveSecureFile(Options, AppPath.LocalConnectOptionsFilePath);
    }

    #endregion
    
    #region SPID

    public static Guid GetSPID()
    {
        // No default is created or saved here, unlike the options getters above.
        return FileMaster.OpenSecureFile<Guid>(AppPath.SPIDPath);
    }

    public static void SaveSPID(Guid SPID)
    {
        if (!Directory.Exists(AppPath.CommonDocumentsLiteViewerPath))
        {
            Directory.CreateDirectory(AppPath.CommonDocumentsLiteViewerPath);
        }

        FileMaster.SaveSecureFile(SPID, AppPath.SPIDPath);
    }

    #endregion
    

    #region Last Update Status

    /// <summary>
    /// Plain JSON, not the secure format used above. A missing file gives a status with both flags
    /// false.
    /// </summary>
    public static UpdateStatus GetUpdateStatus()
    {
        UpdateStatus result;
        if (!File.Exists(AppPath.UpdateStatusFilePath))
        {
            result = new UpdateStatus();
        }
        else
        {
            result = JsonConvert.DeserializeObject<UpdateStatus>(File.ReadAllText(AppPath.UpdateStatusFilePath));
        }

        return result;
    }

    public static void SetFailUpdate(bool turn)
    {
        // Read-modify-write: Restored keeps its stored value and only FailUpdate changes.
        var updateStatus = GetUpdateStatus();
        updateStatus.FailUpdate = turn;
        updateStatus.Save();
    }

    #endregion

  
}
