// The stand-in servers for this machine, in one program: each part of the project that talks to
// a server it can't reach here adds its server below. Runs until Ctrl+C.
namespace Servers;

public static class Program
{
    public static async Task Main(string[] args)
    {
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
