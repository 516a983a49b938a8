// Stand-in NTP server for this machine: answers SNTP client requests on UDP (port 123 on the
// loopback address by default) with this machine's clock, so that the time task has a server to
// ask here.
using System.Net;
using System.Net.Sockets;

namespace Servers;

public sealed class NtpServer : IDisposable
{
    private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private readonly UdpClient _udp;

    public NtpServer(IPEndPoint endPoint)
    {
        _udp = new UdpClient(endPoint);
    }

    /// <summary>Binds and answers in the background until disposed.</summary>
    public static NtpServer Start(IPEndPoint endPoint)
    {
        var server = new NtpServer(endPoint);
        _ = server.ServeAsync();
        Console.WriteLine($"NTP server on udp {endPoint}");
        return server;
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            UdpReceiveResult request;
            try
            {
                request = await _udp.ReceiveAsync();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }
            if (request.Buffer.Length < 48 || (request.Buffer[0] & 0x07) != 3)
            {
                continue;
            }

            var received = DateTime.UtcNow;
            var reply = new byte[48];
            // LI = 0, the client's version, mode 4 (server); stratum 1 with reference "LOCL".
            reply[0] = (byte)((request.Buffer[0] & 0x38) | 4);
            reply[1] = 1;
            reply[2] = request.Buffer[2];
            reply[3] = unchecked((byte)-20);
            "LOCL"u8.CopyTo(reply.AsSpan(12));
            WriteTimestamp(reply, 16, received);
            // The originate timestamp is the client's transmit timestamp, echoed.
            Array.Copy(request.Buffer, 40, reply, 24, 8);
            WriteTimestamp(reply, 32, received);
            WriteTimestamp(reply, 40, DateTime.UtcNow);
            try
            {
                await _udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
            }
            catch (SocketException)
            {
            }
        }
    }

    private static void WriteTimestamp(byte[] data, int offset, DateTime time)
    {
        ulong ticks = (ulong)(time - NtpEpoch).Ticks;
        ulong seconds = ticks / TimeSpan.TicksPerSecond;
        ulong fraction = ((ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
        for (int i = 0; i < 4; i++)
        {
            data[offset + 3 - i] = (byte)(seconds >> (8 * i));
            data[offset + 7 - i] = (byte)(fraction >> (8 * i));
        }
    }

    public void Dispose()
    {
        _udp.Dispose();
    }
}
