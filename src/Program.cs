using Microsoft.Extensions.Logging;
using Snitch.Api;
using Snitch.Api.IdApi;
using Snitch.Api.User;
using Snitch.Core.Config;
using Snitch.Core.Logging.ConsoleProvider;
using Snitch.Core.Logging.Extensions;
using Snitch.Core.Logging.FileProvider;
using Snitch.Core.Utilities;
using Snitch.Server;
using Snitch.Server.Options;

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
            var idAddress = Dilettante.DeShifrovka<AddressPack>(AddressStorage.GetAddressStorage().LVIDAdrresses).Adrresses[0];
            logger.LogInformation("Public id {PublicId}", (await IdApiManager.GetPublicId(idAddress, spid)).PublicId);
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

        // The worker's local TCP server; the default port is the setting SNITCH_LOCAL_SERVER_PORT.
        var localPort = ConfigMaster.GetLocalConnectOptions(int.Parse(Environment.GetEnvironmentVariable("SNITCH_LOCAL_SERVER_PORT") ?? "17002")).WorkerLocalServerPort;
        var localServer = new WorkerLocalServer(loggerFactory.CreateLogger("Snitch.LocalServer"),
            new DefaultObtadexServerOptions("127.0.0.1", localPort) { ServerPort = localPort });
        localServer.StartInServerMode();

        // The UDP portal peer, pinging the first handshake server of the address book.
        var handShakeServer = Dilettante.DeShifrovka<AddressPack>(AddressStorage.GetAddressStorage().HandShakeServerAdrresses).Adrresses[0];
        var portalServer = new PortalServer(loggerFactory.CreateLogger("Snitch.PortalServer"),
            new DefaultObtadexServerOptions(handShakeServer.IP, handShakeServer.Port));
        await portalServer.InitializeAsync();

        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.TrySetResult();
        };
        logger.LogInformation("Started; Ctrl+C stops");
        await stop.Task;

        portalServer.Dispose();
        localServer.Dispose();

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
