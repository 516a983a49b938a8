using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BinaryPack;
using Microsoft.Extensions.Logging.Abstractions;
using Servers;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Server;
using Snitch.Server.Options;
using Xunit;
using WebRequest = Snitch.Core.Web.WebRequest;
using WebResponse = Snitch.Core.Web.WebResponse;

namespace Snitch.Tests.Transport;

public class UdpTransportTests
{
    internal static PortalServer Peer(int corePort = 1) =>
        new(NullLogger.Instance, new DefaultObtadexServerOptions("127.0.0.1", corePort) { PingDelay = TimeSpan.FromMilliseconds(200) });

    private static WebRequest SpeedTestRequest(PortalServer peer, int size, out byte[] payload)
    {
        var request = new SpeedTestRequest(size);
        payload = request.data.ToArray();
        return new WebRequest { Type = (ushort)RequestMarkEnum.SpeedTestRequest, RequestId = Guid.NewGuid(), Data = BinaryConverter.Serialize(request) };
    }

    private static async Task AssertEchoed(Task<WebResponse> sent, byte[] payload)
    {
        var response = await sent;
        Assert.Null(response.Exception);
        Assert.Equal(payload, BinaryConverter.Deserialize<SpeedTestResponse>(response.Data).data);
    }

    [Fact]
    public async Task PingFastPingAndSpeedTestReachThePeer()
    {
        var b = Peer();
        b.Start();
        var a = Peer(b.Port);
        a.Start();
        try
        {
            Assert.True(await a.Ping());
            Assert.True(await a.FastPing());
            var speed = await a.SpeedTest();
            Assert.True(speed.IsSuccess, speed.Exception?.Message);
            Assert.True(speed.Value > 0);
        }
        finally
        {
            a.Dispose();
            b.Dispose();
        }
    }

    [Fact]
    public async Task PingLoopRaisesConnectedAndDisconnectedWhenThePeerGoes()
    {
        var b = Peer();
        b.Start();
        var a = Peer(b.Port);
        var connected = new TaskCompletionSource();
        var disconnected = new TaskCompletionSource();
        a.OnConnectedAsync += (_, _) => { connected.TrySetResult(); return Task.CompletedTask; };
        a.OnDisconnectedAsync += (_, _) => { disconnected.TrySetResult(); return Task.CompletedTask; };
        try
        {
            await a.InitializeAsync();
            await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));

            b.Dispose();
            await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(a.IsConnected);
            Assert.False(await a.FastPing());
        }
        finally
        {
            a.Dispose();
        }
    }

    [Fact]
    public async Task RequestsAreBatchedWhenSinglePacketModeIsOff()
    {
        var b = Peer();
        b.Start();
        var a = Peer(b.Port);
        a.Options.DefaultSinglePacketMode = false;
        a.Start();
        try
        {
            var sends = Enumerable.Range(0, 5).Select(_ =>
            {
                var request = SpeedTestRequest(a, 60, out var payload);
                return AssertEchoed(a.SendRequestAsync(request), payload);
            });
            await Task.WhenAll(sends);
        }
        finally
        {
            a.Dispose();
            b.Dispose();
        }
    }

    [Fact]
    public async Task TraficControlPacesTheSends()
    {
        var b = Peer();
        b.Start();
        var a = Peer(b.Port);
        a.Options.TraficControl = true;
        a.Options.Shakal = 0;
        a.Start();
        try
        {
            // About 1500 bytes a packet at 86250 bytes/s: some 17 ms between packets, past the 15 ms
            // at which the wait yields before it spins.
            var watch = Stopwatch.StartNew();
            var sends = Enumerable.Range(0, 10).Select(_ =>
            {
                var request = SpeedTestRequest(a, 1400, out var payload);
                request.Trafic = true;
                request.DefaultSinglePacketMode = false;
                request.SinglePacket = true;
                return AssertEchoed(a.SendRequestAsyncControl(request, TimeSpan.FromSeconds(3)), payload);
            });
            await Task.WhenAll(sends);
            Assert.True(watch.ElapsedMilliseconds >= 150, $"{watch.ElapsedMilliseconds} ms");
            // Sent packets leave the traffic queue.
            var queue = typeof(CoreObtadexUdpServer).GetField("TraficDictionary", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Empty((ICollection)queue.GetValue(a));
        }
        finally
        {
            a.Dispose();
            b.Dispose();
        }
    }

    [Fact]
    public async Task RequestSentWithSocketArgsReachesTheirEndPoint()
    {
        using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var a = Peer();
        a.Start();
        try
        {
            var request = SpeedTestRequest(a, 60, out _);
            var sent = await a.SendRequestInternalAsyncNoResponse(request, new SocketAsyncEventArgs { RemoteEndPoint = receiver.Client.LocalEndPoint }, SocketFlags.None);
            Assert.True(sent.IsSuccess, sent.Exception?.Message);

            var datagram = await receiver.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(request.RequestId, BinaryConverter.Deserialize<WebPacket>(datagram.Buffer).Requests[0].RequestId);
        }
        finally
        {
            a.Dispose();
        }
    }

    [Fact]
    public async Task HandShakeServerGivesTheEndpointOfAKnownIdAndFailsForAnUnknownOne()
    {
        var central = new HandShakeServer(NullLogger.Instance, 0);
        central.Start();
        var a = Peer(central.Port);
        a.PublicId = 1;
        a.Start();
        var b = Peer(central.Port);
        b.PublicId = 2;
        b.Start();
        try
        {
            var unknown = await a.SendUdpHandShakeRequest(2, true);
            Assert.False(unknown.IsSuccess);
            Assert.Equal("|OS|Unknown public id: 2", unknown.Exception.Message);

            var found = await b.SendUdpHandShakeRequest(1, false);
            Assert.True(found.IsSuccess, found.Exception?.Message);
            Assert.Equal(a.Port, found.Value.Port);
        }
        finally
        {
            a.Dispose();
            b.Dispose();
            central.Dispose();
        }
    }
}
