// Test helper of the route tests, run inside one of their network namespaces (ip netns exec), so
// that IpManager reads that namespace's interfaces and gateway.
//   peer <address> <corePort> <port> <publicId>: the central handshake stand-in on corePort and a
//       PortalServer on port known to it by publicId; prints this side's interfaces
//       (Dilettante-encoded) and runs until stdin closes.
//   find <address> <corePort> <publicId> <targetId> <onlyLocal> <connectInfo>: a PortalServer
//       pinging the central server runs BestIpMaster for targetId with the Dilettante-encoded
//       RdpSessionInfo and prints each candidate as "Type EndPoint Delay MTU".
using Microsoft.Extensions.Logging.Abstractions;
using Servers;
using Snitch.Core.Utilities;
using Snitch.Core.Web.Request;
using Snitch.Server;
using Snitch.Server.Options;

var logger = NullLogger.Instance;
var options = new DefaultObtadexServerOptions(args[1], int.Parse(args[2]));
if (args[0] == "peer")
{
    new HandShakeServer(logger, int.Parse(args[2])).Start();
    options.ServerPort = int.Parse(args[3]);
    var peer = new PortalServer(logger, options) { PublicId = ulong.Parse(args[4]) };
    await peer.InitializeAsync();
    // The central server notes the sender of any handshake request; nobody is asked for yet.
    await peer.SendUdpHandShakeRequest(0, true);
    Console.WriteLine(Dilettante.Shifrovka(IpManager.GetLocalInformation().ToArray()));
    Console.In.ReadToEnd();
}
else
{
    var peer = new PortalServer(logger, options) { PublicId = ulong.Parse(args[3]) };
    await peer.InitializeAsync();
    var master = new BestIpMaster(logger, peer, Dilettante.DeShifrovka<RdpSessionInfo>(args[6]), ulong.Parse(args[4]));
    foreach (var candidate in await master.FastGetBestUdpIp(bool.Parse(args[5])))
    {
        Console.WriteLine($"{candidate.Type} {candidate.EndPoint} {candidate.Delay} {candidate.MTU}");
    }
}
