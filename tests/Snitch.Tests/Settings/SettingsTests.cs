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
        using var kept = new LocalConnectOptionsKept();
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

/// <summary>
/// The local connect options file is the machine's own (under /usr/share on Linux): a test that
/// changes it puts it back as it found it, its bytes or no file.
/// </summary>
public sealed class LocalConnectOptionsKept : IDisposable
{
    private readonly byte[] _found = File.Exists(AppPath.LocalConnectOptionsFilePath) ? File.ReadAllBytes(AppPath.LocalConnectOptionsFilePath) : null;

    public void Dispose()
    {
        if (_found == null)
        {
            File.Delete(AppPath.LocalConnectOptionsFilePath);
        }
        else
        {
            File.WriteAllBytes(AppPath.LocalConnectOptionsFilePath, _found);
        }
    }
}
