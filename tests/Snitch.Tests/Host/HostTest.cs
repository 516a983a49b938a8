using System.Runtime.InteropServices;
using Xunit;

namespace Snitch.Tests.Host;

[CollectionDefinition("Host", DisableParallelization = true)]
public class HostCollection
{
}

/// <summary>
/// Gives each test a fresh copy of the sample host data (stubs/host) named by SNITCH_HOST_DIR, and
/// puts stubs/bin on PATH. Both are process-wide, so the tests that use them (or start a stand-in
/// program that reads them) are one collection.
/// </summary>
[Collection("Host")]
public abstract class HostTest : IDisposable
{
    protected static readonly string Stubs = FindStubs();
    protected readonly string HostDir = Path.Combine(Path.GetTempPath(), "snitch-host-" + Guid.NewGuid().ToString("N"));

    private readonly string _previousHostDir = Environment.GetEnvironmentVariable("SNITCH_HOST_DIR");

    protected HostTest()
    {
        foreach (var file in Directory.GetFiles(Path.Combine(Stubs, "host"), "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(HostDir, Path.GetRelativePath(Path.Combine(Stubs, "host"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", HostDir);
        // The display stand-in is native and reads the process environment, which the line above leaves alone.
        setenv("SNITCH_HOST_DIR", HostDir, 1);
        var path = Environment.GetEnvironmentVariable("PATH");
        var bin = Path.Combine(Stubs, "bin");
        if (!path.Split(':').Contains(bin))
        {
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        }
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SNITCH_HOST_DIR", _previousHostDir);
        if (_previousHostDir == null)
        {
            unsetenv("SNITCH_HOST_DIR");
        }
        else
        {
            setenv("SNITCH_HOST_DIR", _previousHostDir, 1);
        }
        Directory.Delete(HostDir, true);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    private static extern int unsetenv(string name);

    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "host")))
        {
            dir = dir.Parent;
        }
        return Path.Combine(dir.FullName, "stubs");
    }
}
