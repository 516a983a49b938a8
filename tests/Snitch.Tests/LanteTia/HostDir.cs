using Xunit;
using System.Collections.Concurrent;
using LanteTia.Interfaces;
using LanteTia.Models;

namespace Snitch.Tests.LanteTia;

[CollectionDefinition("HostState", DisableParallelization = true)]
public class HostStateCollection
{
}

/// <summary>
/// A temporary host folder named by SNITCH_HOST_DIR for the test's life, with the repo's stubs/bin
/// first on PATH.
/// </summary>
public sealed class HostDir : IDisposable
{
    private readonly string _oldDir = Environment.GetEnvironmentVariable("SNITCH_HOST_DIR");
    private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH");

    public string Dir { get; } = Directory.CreateTempSubdirectory("lantetia-host").FullName;

    public HostDir()
    {
        Directory.CreateDirectory(System.IO.Path.Combine(Dir, "wmi"));
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(System.IO.Path.Combine(root.FullName, "stubs", "bin")))
        {
            root = root.Parent;
        }
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", Dir);
        Environment.SetEnvironmentVariable("PATH", System.IO.Path.Combine(root.FullName, "stubs", "bin") + ":" + _oldPath);
    }

    public string Path(string name) => System.IO.Path.Combine(Dir, name);

    public void Write(string name, string text) => File.WriteAllText(Path(name), text);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", _oldDir);
        Environment.SetEnvironmentVariable("PATH", _oldPath);
        Directory.Delete(Dir, true);
    }
}

public class FakeSender : IMonitoringInformationSender
{
    public ConcurrentQueue<MonitoringInformationModel> Sent { get; } = new();

    public void Send(MonitoringInformationModel monitoringInformationModel) => Sent.Enqueue(monitoringInformationModel);
}
