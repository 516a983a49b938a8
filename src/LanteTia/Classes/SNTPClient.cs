using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace LanteTia.Classes
{
    /// <summary>
    /// Asks an NTP server (UDP 123) for the time in the constructor and sets the system clock to
    /// it; the socket error of an unreachable server is thrown to the caller.
    /// </summary>
    public class SNTPClient
    {
        private const int NtpPort = 123;
        private const int TimeoutMs = 5000;
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SYSTEMTIME systemTime);

        public SNTPClient(string host)
        {
            // The server's offset from the local clock, from the four timestamps of the exchange.
            TimeSpan offset;
            var request = new byte[48];
            // LI = 0, version 4, mode 3 (client).
            request[0] = 0x23;

            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = TimeoutMs;
                udp.Connect(host, NtpPort);

                DateTime originate = DateTime.UtcNow;
                WriteTimestamp(request, 40, originate);
                udp.Send(request, request.Length);

                IPEndPoint remote = null;
                byte[] reply = udp.Receive(ref remote);
                DateTime destination = DateTime.UtcNow;

                if (reply.Length < 48)
                {
                    throw new InvalidDataException("Short NTP reply from " + host);
                }

                DateTime receive = ReadTimestamp(reply, 32);
                DateTime transmit = ReadTimestamp(reply, 40);
                offset = TimeSpan.FromTicks(((receive - originate) + (transmit - destination)).Ticks / 2);
            }

            DateTime now = DateTime.UtcNow + offset;
            SYSTEMTIME systemTime = new SYSTEMTIME
            {
                wYear = (ushort)now.Year,
                wMonth = (ushort)now.Month,
                wDayOfWeek = (ushort)now.DayOfWeek,
                wDay = (ushort)now.Day,
                wHour = (ushort)now.Hour,
                wMinute = (ushort)now.Minute,
                wSecond = (ushort)now.Second,
                wMilliseconds = (ushort)now.Millisecond
            };
            if (!SetSystemTime(ref systemTime))
            {
                throw new InvalidOperationException("The system clock was not set to " + now.ToString("o"));
            }
        }

        /// <summary>
        /// An NTP timestamp: big-endian seconds since 1900 and the binary fraction of a second.
        /// </summary>
        private static DateTime ReadTimestamp(byte[] data, int offset)
        {
            ulong seconds = (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
            ulong fraction = (ulong)data[offset + 4] << 24 | (ulong)data[offset + 5] << 16 | (ulong)data[offset + 6] << 8 | data[offset + 7];
            return NtpEpoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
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
    }
}
