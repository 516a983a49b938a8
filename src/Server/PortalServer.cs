using System.Net;
using System.Net.Sockets;
using BinaryPack;
using Microsoft.Extensions.Logging;
using Snitch.Core;
using Snitch.Core.Abstractions.Server;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;

namespace Snitch.Server;

/// <summary>
/// The UDP peer of a portal: pings the central handshake server at Options.CoreEndPointTo and asks
/// it for the endpoints of other peers by their public id.
/// </summary>
public class PortalServer : CoreObtadexUdpServer
{
    public PortalServer(ILogger logger, IWebObtadexServerOptions options)
    {
        Logger = logger;
        Options = options;
    }

    /// <summary>
    /// This side's public id, sent with each handshake request.
    /// </summary>
    public ulong PublicId { get; set; }

    /// <summary>
    /// Closes the socket and binds a new one on the same port; the receive loop goes on with it.
    /// It pings the central server at once, so that a connection that came back shows without
    /// waiting for the ping loop (BestIpMaster.ServerCheck waits 2 s for it).
    /// </summary>
    public void RestartSocket()
    {
        var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
        socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
        socket.ReceiveBufferSize = Options.ReceiveBufferSize;
        socket.SendBufferSize = Options.ReceiveBufferSize;
        Socket?.Close();
        socket.Bind(new IPEndPoint(IPAddress.IPv6Any, Port));
        Socket = socket;
        Task.Run(async () =>
        {
            if (await Ping())
            {
                await ManageConnectionAsync();
            }
        });
    }

    /// <summary>
    /// Tells the handshake server this side's id (the server notes the endpoint it came from) and
    /// asks for the endpoint of targetPublicId.
    /// </summary>
    public async Task<Result<IPEndPoint>> SendUdpHandShakeRequest(ulong targetPublicId, bool set)
    {
        try
        {
            var request = GenerateRequest(BinaryConverter.Serialize(new UdpHandShakeRequest
            {
                FromPublicId = PublicId,
                ToPublicId = targetPublicId,
                Set = set
            }), (ushort)RequestMarkEnum.UdpHandShakeRequest);
            request.DefaultSinglePacketMode = false;
            request.SinglePacket = true;

            var webResponse = await SendRequestAsyncControl(request, 3, TimeSpan.FromSeconds(1));
            if (webResponse.Exception != null)
            {
                throw webResponse.Exception;
            }

            var response = BinaryConverter.Deserialize<UdpHandShakeResponse>(webResponse.Data);
            if (!string.IsNullOrWhiteSpace(response.ErrorString))
            {
                throw new Exception("|OS|" + response.ErrorString);
            }

            return Result.Ok(IPEndPoint.Parse(response.ToEndPoint));
        }
        catch (Exception e)
        {
            Logger.LogWarning("SendUdpHandShakeRequest failed: " + e.Message);
            return Result.Fail<IPEndPoint>(e);
        }
    }
}
