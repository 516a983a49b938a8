using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using BinaryPack;
using Microsoft.Extensions.Logging.Abstractions;
using Snitch.Core.Web;
using Snitch.Core.Web.Request;
using Snitch.Core.Web.Response;
using Snitch.Server;
using Snitch.Server.Options;
using Xunit;
using WebRequest = Snitch.Core.Web.WebRequest;
using WebResponse = Snitch.Core.Web.WebResponse;

namespace Snitch.Tests.Transport;

public class TcpTransportTests
{
    private static DefaultObtadexServerOptions Options(int port = 0) =>
        new("127.0.0.1", port) { PingDelay = TimeSpan.FromMilliseconds(200) };

    private static WorkerLocalServer StartServer(int port = 0)
    {
        var server = new WorkerLocalServer(NullLogger.Instance, Options(port));
        server.Options.ServerPort = port;
        server.StartInServerMode();
        return server;
    }

    private static async Task<WorkerLocalServer> ConnectClient(int port, TaskCompletionSource connected, TaskCompletionSource disconnected = null)
    {
        var client = new WorkerLocalServer(NullLogger.Instance, Options());
        client.SetEndPoint(port);
        client.OnConnectedAsync += (_, _) => { connected.TrySetResult(); return Task.CompletedTask; };
        client.OnDisconnectedAsync += (_, _) => { disconnected?.TrySetResult(); return Task.CompletedTask; };
        await client.StartInClientMode();
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        return client;
    }

    [Fact]
    public async Task ClientConnectsPingsAndSpeedTestEchoes()
    {
        var server = StartServer();
        var client = await ConnectClient(server.Port, new TaskCompletionSource());
        try
        {
            // The ping loop goes on every PingDelay (200 ms here).
            var firstPing = client.LastPingTime;
            var watch = Stopwatch.StartNew();
            while (client.LastPingTime == firstPing && watch.Elapsed < TimeSpan.FromSeconds(5))
            {
                await Task.Delay(50);
            }
            Assert.True(client.LastPingTime > firstPing);
            Assert.True(client.IsConnected);

            var speed = await client.SpeedTestAsync();
            Assert.True(speed.IsSuccess, speed.Exception?.Message);
            Assert.True(speed.Value > 0);
        }
        finally
        {
            client.Disconnect();
            server.Dispose();
        }
    }

    [Fact]
    public async Task UnknownRequestTypeComesBackWithTheRemoteError()
    {
        var server = StartServer();
        var client = await ConnectClient(server.Port, new TaskCompletionSource());
        try
        {
            var watch = Stopwatch.StartNew();
            var response = await client.SendRequestAsyncControl(new byte[1], 9999, TimeSpan.FromSeconds(3));

            Assert.Null(response.Exception);
            var e = Assert.Throws<Exception>(() => client.CheckOkResponse(response));
            Assert.Equal("|OS|Can't initialize request for: 9999", e.Message);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2));
        }
        finally
        {
            client.Disconnect();
            server.Dispose();
        }
    }

    [Fact]
    public async Task RequestWithNoAnswerTimesOut()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        await socket.ConnectAsync((IPEndPoint)listener.LocalEndpoint);
        using var silent = await listener.AcceptSocketAsync();
        var client = new WorkerLocalServer(NullLogger.Instance, Options());

        var response = await client.SendRequestAsyncControl(socket, new byte[1], 4, TimeSpan.FromMilliseconds(300));

        Assert.Equal("Timeout: 300 ms.", response.Exception?.Message);
    }

    [Fact]
    public void ServerDisposedWhileAcceptingEndsQuietly()
    {
        // Closing the socket completes the pending accept; the accept loop must end, not throw on
        // a thread-pool callback, which would kill the process.
        for (var i = 0; i < 500; i++)
        {
            var server = StartServer();
            Thread.Sleep(i % 5);
            server.Dispose();
        }
    }

    [Fact]
    public async Task ClientSeesTheServerGoAndReconnectsWhenItIsBack()
    {
        var first = new DroppableServer();
        first.StartInServerMode();
        var port = first.Port;
        var connected = new TaskCompletionSource();
        var disconnected = new TaskCompletionSource();
        var client = await ConnectClient(port, connected, disconnected);
        WorkerLocalServer second = null;
        try
        {
            var reconnected = new TaskCompletionSource();
            client.OnConnectedAsync += (_, _) => { reconnected.TrySetResult(); return Task.CompletedTask; };

            first.Drop();
            await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.False(client.IsConnected);

            second = StartServer(port);
            await reconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(client.IsConnected);
        }
        finally
        {
            client.Disconnect();
            second?.Dispose();
        }
    }

    [Fact]
    public async Task BodiesSplitAcrossSegmentsAreReadWholeByServerAndClient()
    {
        // Server side: a ping whose body comes in two pieces is answered.
        var server = StartServer();
        try
        {
            using var raw = new TcpClient { NoDelay = true };
            await raw.ConnectAsync(IPAddress.Loopback, server.Port);
            var ping = new WebRequest { Type = (ushort)RequestMarkEnum.PingRequest, RequestId = Guid.NewGuid(), Data = BinaryConverter.Serialize(new PingRequest()) };
            await SendSplit(raw.GetStream(), ping);
            var answer = await ReadFrame(raw.GetStream()).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(((ushort)RequestMarkEnum.ResponseRequest, ping.RequestId), (answer.Type, answer.RequestId));
        }
        finally
        {
            server.Dispose();
        }

        // Client side: pings answered in two pieces bring the link up.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            using var peer = await listener.AcceptTcpClientAsync();
            peer.NoDelay = true;
            while (true)
            {
                var request = await ReadFrame(peer.GetStream());
                await SendSplit(peer.GetStream(), new WebRequest { Type = (ushort)RequestMarkEnum.ResponseRequest, RequestId = request.RequestId, Data = BinaryConverter.Serialize(new PingResponse()) });
            }
        });
        var client = await ConnectClient(((IPEndPoint)listener.LocalEndpoint).Port, new TaskCompletionSource());
        client.Disconnect();
    }

    [Fact]
    public async Task ClientReconnectsWhenTheLinkGoesSilent()
    {
        // The peer accepts and never answers, as a link dropped without a reset looks; the failed
        // ping must lead to a new connection.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new WorkerLocalServer(NullLogger.Instance, Options());
        client.SetEndPoint(((IPEndPoint)listener.LocalEndpoint).Port);
        await client.StartInClientMode();
        try
        {
            using var first = await listener.AcceptSocketAsync().WaitAsync(TimeSpan.FromSeconds(5));
            using var second = await listener.AcceptSocketAsync().WaitAsync(TimeSpan.FromSeconds(10));
        }
        finally
        {
            client.Disconnect();
        }
    }

    [Fact]
    public async Task RequestLargerThanAFrameFailsAndTheLinkGoesOn()
    {
        var server = StartServer();
        var client = await ConnectClient(server.Port, new TaskCompletionSource());
        try
        {
            var big = await client.SendRequestAsyncControl(Enumerable.Repeat((byte)0xFF, 70000).ToArray(), 9999, TimeSpan.FromSeconds(3));
            Assert.StartsWith("Request of ", big.Exception?.Message);

            var next = await client.SendRequestAsyncControl(new byte[1], 9999, TimeSpan.FromSeconds(3));
            Assert.Null(next.Exception);
        }
        finally
        {
            client.Disconnect();
            server.Dispose();
        }
    }

    private static async Task SendSplit(NetworkStream stream, WebRequest request)
    {
        var body = BinaryConverter.Serialize(request);
        var frame = BitConverter.GetBytes((ushort)body.Length).Concat(body).ToArray();
        await stream.WriteAsync(frame.AsMemory(0, frame.Length / 2));
        await Task.Delay(200);
        await stream.WriteAsync(frame.AsMemory(frame.Length / 2));
    }

    private static async Task<WebRequest> ReadFrame(NetworkStream stream)
    {
        var prefix = new byte[2];
        await stream.ReadExactlyAsync(prefix);
        var body = new byte[BitConverter.ToUInt16(prefix)];
        await stream.ReadExactlyAsync(body);
        return BinaryConverter.Deserialize<WebRequest>(body);
    }

    /// <summary>
    /// A server that can go away as a stopped process does: listening socket and client links closed.
    /// </summary>
    private class DroppableServer : CoreObtadexTcpServer
    {
        private readonly ConcurrentBag<Socket> _clients = new();

        public DroppableServer()
        {
            Logger = NullLogger.Instance;
            Options = TcpTransportTests.Options();
        }

        public override Task<WebResponse> ManageRequest(WebRequest webRequest, Socket socket)
        {
            _clients.Add(socket);
            return base.ManageRequest(webRequest, socket);
        }

        public void Drop()
        {
            Dispose();
            foreach (var socket in _clients)
            {
                socket.Close();
            }
        }
    }
}
