// Stand-in for the central UDP handshake server, built on the project's own UDP peer. It answers
// ping and speed test (the base class does) and UdpHandShakeRequest: it notes each sender's public
// id with the endpoint the request came from, and answers with the endpoint of ToPublicId, or a
// failure for an id it has not seen. Its port: $SNITCH_HANDSHAKE_PORT (0 or unset: any free port).
using System.Collections.Concurrent;
using System.Net;
using BinaryPack;
using Microsoft.Extensions.Logging;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Server;
using Snitch.Server.Options;
using WebRequest = Snitch.Core.Web.WebRequest;
using WebResponse = Snitch.Core.Web.WebResponse;

namespace Servers;

public class HandShakeServer : CoreObtadexUdpServer
{
    private readonly ConcurrentDictionary<ulong, IPEndPoint> _peers = new();

    public HandShakeServer(ILogger logger, int port)
    {
        Logger = logger;
        Options = new DefaultObtadexServerOptions("127.0.0.1", port) { ServerPort = port };
    }

    /// <summary>Starts one on the port of the setting; returns the port it listens on.</summary>
    public static int Run(ILogger logger)
    {
        var server = new HandShakeServer(logger, int.Parse(Environment.GetEnvironmentVariable("SNITCH_HANDSHAKE_PORT") ?? "0"));
        server.Start();
        return server.Port;
    }

    public override async Task<WebResponse> ManageRequest(WebRequest webRequest, IPEndPoint remoteEndPoint)
    {
        if (webRequest.Type != (ushort)RequestMarkEnum.UdpHandShakeRequest)
        {
            return await base.ManageRequest(webRequest, remoteEndPoint);
        }

        var request = BinaryConverter.Deserialize<UdpHandShakeRequest>(webRequest.Data);
        _peers[request.FromPublicId] = remoteEndPoint;
        if (!_peers.TryGetValue(request.ToPublicId, out var endPoint))
        {
            throw new Exception($"Unknown public id: {request.ToPublicId}");
        }

        return new WebResponse
        {
            Data = BinaryConverter.Serialize(new UdpHandShakeResponse { Ok = true, ToEndPoint = endPoint.ToString() })
        };
    }
}
