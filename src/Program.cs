using Microsoft.Extensions.Logging;
using Snitch.Api;
using Snitch.Api.User;
using Snitch.Core.Config;
using Snitch.Core.Logging.ConsoleProvider;
using Snitch.Core.Logging.Extensions;
using Snitch.Core.Logging.FileProvider;
using Snitch.Core.Utilities;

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

        // The API: public id, then sign-in and sync with the Global API, then with the Local API.
        CompSync globalSync = null, localSync = null;
        try
        {
            var restored = false;
            var global = Connector.getInstance(Connector.TypeOfConnector.Global, null);
            global.Connect();
            globalSync = CompSync.getInstance(global);
            globalSync.Sync(ref restored, false);
            logger.LogInformation("Global API: user {User}, comp {CompId}, public id {PublicId}, restored {Restored}", global.AuthenticateResponse?.Id, global._compModel.CompId, global._compModel.PublicId, restored);
            var local = Connector.getInstance(Connector.TypeOfConnector.Local, null, global);
            local.Connect();
            localSync = CompSync.getInstance(local);
            localSync.Sync(ref restored, false);
            logger.LogInformation("Local API: user {User}, comp {CompId}, restored {Restored}", local.AuthenticateResponse?.Id, local._compModel.CompId, restored);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "API sign-in or sync failed");
        }

        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.TrySetResult();
        };
        logger.LogInformation("Started; Ctrl+C stops");
        await stop.Task;

        foreach (var sync in new[] { globalSync, localSync })
        {
            try
            {
                sync?.EndSession();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "API EndSession failed");
            }
        }
        logger.LogInformation("Stopped");
    }
}
