using System.Diagnostics;
using Snitch.Core.Config;
using Xunit;

namespace Snitch.Tests.Settings;

public class StartTests
{
    [Fact]
    public void ProgramLogsToConsoleAndFileAndStopsOnCtrlC()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet", typeof(Snitch.Program).Assembly.Location)
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true
        };
        using var process = Process.Start(start);
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Ctrl+C"))
        {
        }
        Assert.NotNull(line);

        Process.Start("kill", $"-INT {process.Id}").WaitForExit();
        Assert.True(process.WaitForExit(20000));
        Assert.Equal(0, process.ExitCode);
        var log = File.ReadAllText(Path.Combine(folder, AppPath.ServiceLogsPath + "\\Service.log"));
        Assert.Contains("SPID", log);
        Assert.Contains("Stopped", log);
    }
}
