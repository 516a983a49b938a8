using Microsoft.Extensions.Logging;
using Snitch.Core.Config;
using Snitch.Core.Logging.ConsoleProvider;
using Snitch.Core.Logging.Extensions;
using Snitch.Core.Logging.FileProvider;

namespace Snitch;

public static class Program
{
    public static async Task Main(string[] args)
    {
        Directory.CreateDirectory(AppPath.ServiceLogsPath);
        using var loggerFactory = LoggerFactory.Create(_ => { });
        loggerFactory.AddConsoleProvider(new ConsoleLoggerOptions());
        loggerFactory.AddFileProvider(new FileLoggerOptions { LogFilePath = AppPath.ServiceLogsPath + "\\Service.log" });
        var logger = loggerFactory.CreateLogger("Snitch.Program");

        var clientOptions = ConfigMaster.GetClientOptions();
        logger.LogInformation("Client options loaded");

        var spid = ConfigMaster.GetSPID();
        if (spid == Guid.Empty)
        {
            spid = Guid.NewGuid();
            ConfigMaster.SaveSPID(spid);
        }
        logger.LogInformation("SPID {Spid}", spid);

        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.TrySetResult();
        };
        logger.LogInformation("Started; Ctrl+C stops");
        await stop.Task;

        logger.LogInformation("Stopped");
    }
}
