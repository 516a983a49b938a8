using Newtonsoft.Json.Linq;
using Snitch.Client.Options;
using Snitch.Core.Config;
using Xunit;

namespace Snitch.Tests.Settings;

[Collection("AppPath")]
public class SettingsTests
{
    private static readonly string ClientOptionsPath = AppPath.CommonDocumentsLiteViewerPath + "\\ClientOptions.json";

    [Fact]
    public void ClientOptionsAndSpidAreWrittenOnFirstStartAndReadBackUnchanged()
    {
        File.Delete(ClientOptionsPath);
        File.Delete(AppPath.SPIDPath);

        Assert.NotNull(ConfigMaster.GetClientOptions());
        var written = File.ReadAllText(ClientOptionsPath);
        Assert.NotNull(ConfigMaster.GetClientOptions());
        Assert.Equal(written, File.ReadAllText(ClientOptionsPath));

        Assert.Equal(Guid.Empty, ConfigMaster.GetSPID());
        var spid = Guid.NewGuid();
        ConfigMaster.SaveSPID(spid);
        Assert.Equal(spid, ConfigMaster.GetSPID());
    }

    [Fact]
    public void LocalConnectOptionsKeepTheFirstPort()
    {
        File.Delete(AppPath.LocalConnectOptionsFilePath);

        Assert.Equal(5101, ConfigMaster.GetLocalConnectOptions(5101).WorkerLocalServerPort);
        Assert.Equal(5101, ConfigMaster.GetLocalConnectOptions(5202).WorkerLocalServerPort);
    }

    [Fact]
    public void UnreadableSecureFileGivesTheDefault()
    {
        Directory.CreateDirectory(AppPath.CommonDocumentsLiteViewerPath);
        File.WriteAllText(AppPath.SPIDPath, "not a secure file");
        File.WriteAllText(ClientOptionsPath, "not a secure file");

        Assert.Equal(Guid.Empty, ConfigMaster.GetSPID());
        Assert.NotNull(ConfigMaster.GetClientOptions());
        Assert.Equal(ClientOptions.GetDefault().GetType(), ConfigMaster.GetClientOptions().GetType());
    }

    [Fact]
    public void UpdateStatusRoundTripsAsPlainJson()
    {
        Directory.CreateDirectory(AppPath.MainConfigPath);
        File.Delete(AppPath.UpdateStatusFilePath);
        Assert.False(ConfigMaster.GetUpdateStatus().FailUpdate);

        ConfigMaster.SetFailUpdate(true);

        Assert.True(ConfigMaster.GetUpdateStatus().FailUpdate);
        Assert.True(JObject.Parse(File.ReadAllText(AppPath.UpdateStatusFilePath))["FailUpdate"].Value<bool>());
        ConfigMaster.SetFailUpdate(false);
        Assert.False(ConfigMaster.GetUpdateStatus().FailUpdate);
    }
}
