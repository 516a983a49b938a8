using System.Diagnostics;
using Microsoft.Extensions.Logging.Abstractions;
using Servers;
using Snitch.Api;
using Snitch.Core.Config;
using Snitch.Core.Utilities;
using Snitch.Tests.Api;
using Xunit;

namespace Snitch.Tests.Settings;

[Collection("AppPath")]
public class StartTests
{
    [Fact]
    public void ProgramLogsToConsoleAndFileAndStopsOnCtrlC()
    {
        // The program makes the machine's local connect options file when there is none.
        using var kept = new LocalConnectOptionsKept();
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The start reads the address book: the handshake server stand-in's address.
        var central = new HandShakeServer(NullLogger.Instance, 0);
        central.Start();
        File.WriteAllText(Path.Combine(folder, AppPath.MainConfigPath + AddressStorage.FileName),
            Dilettante.Shifrovka(new AddressStorage { HandShakeServerAdrresses = AddressBook.Pack(central.Port) }));
        // And the API settings: the API server stand-in's address, trusted through SSL_CERT_FILE.
        var api = new ApiServer("127.0.0.1", 0, ApiFixture.Certificate);
        Setup.WriteSettings(new() { IP = "127.0.0.1", Port = api.Port }, folder);
        // And a LanteTia task, whose reports go to the API server.
        File.WriteAllText(Path.Combine(folder, AppPath.TaskListFilePath), "[{\"Name\":\"ProcessesCountMonitoring\",\"Id\":1,\"Type\":2,\"Interval\":100,\"Enabled\":true}]");
        var start = new ProcessStartInfo("dotnet", typeof(Snitch.Program).Assembly.Location)
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            Environment = { ["SSL_CERT_FILE"] = ApiFixture.CertificateFile, ["SNITCH_HOST_DIR"] = ApiFixture.FindUp("stubs/host") }
        };
        using var process = Process.Start(start);
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Ctrl+C"))
        {
        }
        Assert.NotNull(line);
        Assert.True(SpinWait.SpinUntil(() => api.Data.Monitoring.Count > 0, 10000));

        Process.Start("kill", $"-INT {process.Id}").WaitForExit();
        Assert.True(process.WaitForExit(20000));
        Assert.Equal(0, process.ExitCode);
        central.Dispose();
        var log = File.ReadAllText(Path.Combine(folder, AppPath.ServiceLogsPath + "\\Service.log"));
        Assert.Contains("SPID", log);
        Assert.Contains("Stopped", log);
        Assert.Contains("Public id", log);
        Assert.Contains("Local API: user", log);
        Assert.Equal(2, api.Paths.Count(p => p == "/api/Comp/EndSession"));
    }
}
