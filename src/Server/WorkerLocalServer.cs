using Microsoft.Extensions.Logging;
using Snitch.Core.Abstractions.Server;

namespace Snitch.Server;

/// <summary>
/// The worker's local TCP server (or, with SetEndPoint and StartInClientMode, a client of one):
/// answers ping and speed test.
/// </summary>
public class WorkerLocalServer : CoreObtadexTcpServer
{
    public WorkerLocalServer(ILogger logger, IWebObtadexServerOptions options)
    {
        Logger = logger;
        Options = options;
    }
}
