using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using Snitch.Api.CompInfo.Classes.Software;
using Snitch.Core.Config;
using Xunit;

namespace Snitch.Tests.Files;

/// <summary>
/// The install layout is built from AppPath; on Linux its backslash paths are names in the working folder.
/// </summary>
[Collection("AppPath")]
public class SoftwareTests : IDisposable
{
    private static readonly string Root = AppPath.LiteViewerPath;
    private static readonly string ServiceExe = Root + "\\Service\\" + AppPath.ServiceName + ".exe";
    private static readonly string UpdaterExe = Root + "\\Updater\\Updater.exe";
    private static readonly string TempUpdater = Root + "\\Temp\\Updater.exe";

    public SoftwareTests()
    {
        Clean();
        Directory.CreateDirectory(Root);
    }

    public void Dispose() => Clean();

    private static void Clean()
    {
        foreach (var dir in new[] { Root, Root + "\\Temp\\Update", Root + "\\Temp\\Update\\64\\Updater", Root + "\\Updater" })
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        foreach (var file in new[] { AppPath.ClientPath, ServiceExe, UpdaterExe, TempUpdater, TempUpdater + ".args", Root + "\\Updater.exe" })
            File.Delete(file);
    }

    private static string Dll(Type type) => type.Assembly.Location;

    private static Version VersionOf(string file) => Version.Parse(FileVersionInfo.GetVersionInfo(file).FileVersion);

    private static byte[] Pack(bool withUpdater)
    {
        using var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Dll(typeof(SoftVersions)), "Lib.dll");
            if (withUpdater)
            {
                // The updater is an executable script that writes more than a pipe holds and records the arguments it was started with.
                var updater = zip.CreateEntry("Updater.exe");
                updater.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
                using var writer = new StreamWriter(updater.Open());
                writer.Write("#!/bin/sh\nseq 30000\necho \"$@\" > \"$0.args\"\n");
            }
        }
        return memory.ToArray();
    }

    [Fact]
    public void GetCurrentVersions_ReadsClientServiceAndUpdaterFiles()
    {
        File.Copy(Dll(typeof(SoftVersions)), AppPath.ClientPath);
        File.Copy(Dll(typeof(Newtonsoft.Json.JsonConvert)), ServiceExe);
        File.Copy(Dll(typeof(MessagePack.MessagePackSerializer)), UpdaterExe);

        var versions = SoftwareVersions.GetCurrentVersions();

        Assert.Equal(VersionOf(Dll(typeof(SoftVersions))), versions.ClientVersion);
        Assert.Equal(VersionOf(Dll(typeof(Newtonsoft.Json.JsonConvert))), versions.ServiceVersion);
        Assert.Equal(VersionOf(Dll(typeof(MessagePack.MessagePackSerializer))), versions.UpdaterVersion);
        File.Delete(ServiceExe);
        Assert.Throws<FileNotFoundException>(() => SoftwareVersions.GetCurrentVersions());
    }

    [Fact]
    public async Task UnpackingUpdate_Bytes_OnlyUpdater_UpdateUpdaterCopiesIt()
    {
        UpdateManager.CheckPath(false);

        Assert.True(UpdateManager.UnpackingUpdate(Pack(true)));
        // The pack goes into Temp\Update; on Windows its 64\Updater folder is the update path, here a name of its own.
        Assert.True(File.Exists(Root + "\\Temp\\Update/Lib.dll"));
        Directory.Move(Root + "\\Temp\\Update", Root + "\\Temp\\Update\\64\\Updater");
        Assert.False(UpdateManager.OnlyUpdater());
        File.Delete(Root + "\\Temp\\Update\\64\\Updater/Lib.dll");
        Assert.True(UpdateManager.OnlyUpdater());

        await UpdateManager.UpdateUpdater(false);

        Assert.Contains("$0.args", File.ReadAllText(Root + "\\Updater/Updater.exe"));
        Assert.False(Directory.Exists(Root + "\\Temp\\Update\\64\\Updater"));
    }

    [Fact]
    public async Task SelfContainedPack_UpdateUpdater_StartUpdaterRunsItAndWaits()
    {
        File.Copy(Dll(typeof(Newtonsoft.Json.JsonConvert)), Root + "/Client.dll");
        UpdateManager.CheckPath(true);
        var pack = new SoftFileModel { Module = "BoundPack64", FileArray = Pack(true) };

        Assert.True(UpdateManager.UnpackingUpdate(pack));
        await UpdateManager.UpdateUpdater(true);
        Assert.True(Task.Run(() => UpdateManager.StartUpdater(true)).Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal("True\n", File.ReadAllText(TempUpdater + ".args"));
        Assert.True(File.Exists(Root + "\\Updater.exe"));
        Assert.Equal(VersionOf(Dll(typeof(Newtonsoft.Json.JsonConvert))).ToString(), SoftwareVersions.GetSelfContainedCurentVersions().Single(x => x.Name == "Client.dll").Version);
        var update = SoftwareVersions.GetSelfContainedUpdateVersions().Single();
        Assert.Equal(("Lib.dll", VersionOf(Dll(typeof(SoftVersions))).ToString()), (update.Name, update.Version));
    }

    [Fact]
    public async Task SelfContainedPack_WithoutUpdater_NothingToStart()
    {
        UpdateManager.CheckPath(true);
        Assert.Empty(SoftwareVersions.GetSelfContainedUpdateVersions());
        Assert.True(UpdateManager.UnpackingUpdate(new SoftFileModel { Module = "BoundPack64", FileArray = Pack(false) }));
        // A single file lands in the update folder ("/" here: the code adds a backslash, a name character),
        // and a path leading out of it is refused.
        Assert.True(UpdateManager.UnpackingUpdate(new SoftFileModel { Module = "Client", Path = "/", Name = "Note.txt", FileArray = new byte[] { 1 } }));
        Assert.True(File.Exists(Root + "\\Temp\\Update/\\Note.txt"));
        Assert.False(UpdateManager.UnpackingUpdate(new SoftFileModel { Module = "Client", Path = "/..", Name = "Out.txt", FileArray = new byte[] { 1 } }));

        await UpdateManager.UpdateUpdater(true);

        Assert.False(UpdateManager.OnlyUpdater());
        Assert.Throws<Win32Exception>(() => UpdateManager.StartUpdater(true));
    }
}
