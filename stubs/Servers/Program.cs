// The stand-in servers for this machine, in one program: each part of the project that talks to
// a server it can't reach here adds its server below. Runs until Ctrl+C.
using Microsoft.Extensions.Logging;
using Snitch.Api;
using Snitch.Core.Logging.ConsoleProvider;
using Snitch.Core.Logging.Extensions;

namespace Servers;

public static class Program
{
    public static async Task Main(string[] args)
    {
        using var loggerFactory = LoggerFactory.Create(_ => { });
        loggerFactory.AddConsoleProvider(new ConsoleLoggerOptions());
        var logger = loggerFactory.CreateLogger("Servers");

        // Each server starts here and puts its address in the book, which is written last.
        var book = new AddressStorage();
        book.HandShakeServerAdrresses = AddressBook.Pack(HandShakeServer.Run(logger));
        AddressBook.Save(book);
        await using var api = ApiServer.StartFromEnvironment();
        Setup.WriteSettings(new() { IP = api.Host, Port = api.Port });

        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.TrySetResult();
        };

        Console.WriteLine("Stand-in servers running; Ctrl+C stops");
        await stop.Task;
    }
}
