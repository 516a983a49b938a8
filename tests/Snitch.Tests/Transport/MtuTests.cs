using System.Net;
using System.Runtime.InteropServices;
using Xunit;

namespace Snitch.Tests.Transport;

/// <summary>
/// MTU and complex tests across a link of MTU 1500: a network namespace of the test's own joined
/// to this one by a veth pair (loopback's 65536 would make the ping search run for long). Needs
/// root and iproute2; skipped otherwise.
/// </summary>
public class MtuTests : IClassFixture<MtuTests.VethNamespace>
{
    private readonly VethNamespace _ns;

    public MtuTests(VethNamespace ns)
    {
        _ns = ns;
    }

    [NetnsFact]
    public async Task MtuTestFindsTheLinkMtu()
    {
        var peer = UdpTransportTests.Peer();
        _ns.RunInside(peer.Start);
        var a = UdpTransportTests.Peer();
        a.Start();
        try
        {
            var mtu = await a.MtuTest(new IPEndPoint(_ns.PeerAddress, peer.Port));

            Assert.True(mtu.IsSuccess, mtu.Error ?? mtu.Exception?.Message);
            Assert.Equal(1472, mtu.Value);
        }
        finally
        {
            a.Dispose();
            peer.Dispose();
        }
    }

    [NetnsFact]
    public async Task ComplexTestGivesDelayAndMtuOfTheRoute()
    {
        var peer = UdpTransportTests.Peer();
        _ns.RunInside(peer.Start);
        var a = UdpTransportTests.Peer();
        a.Start();
        var endPoint = new IPEndPoint(_ns.PeerAddress, peer.Port);
        try
        {
            var candidate = await a.ComplexTest(endPoint);

            Assert.True(candidate.IsSuccess, candidate.Exception?.Message);
            Assert.Equal(endPoint, candidate.Value.EndPoint);
            Assert.True(candidate.Value.Delay > 0);
            Assert.Equal(1472, candidate.Value.MTU);
        }
        finally
        {
            a.Dispose();
            peer.Dispose();
        }
    }

    public sealed class NetnsFactAttribute : FactAttribute
    {
        public NetnsFactAttribute()
        {
            if (!VethNamespace.Available)
            {
                Skip = "needs root and iproute2 (network namespaces)";
            }
        }
    }

    public sealed class VethNamespace : IDisposable
    {
        private const int CLONE_NEWNET = 0x40000000;
        private readonly string _name = $"snitch-mtu-{Environment.ProcessId}";
        private readonly string _veth = $"smtu{Environment.ProcessId % 100000}";

        public static bool Available => OperatingSystem.IsLinux() && Environment.UserName == "root" && Ip("netns list");

        public IPAddress PeerAddress { get; }

        public VethNamespace()
        {
            if (!Available)
            {
                return;
            }

            var net = $"10.{Random.Shared.Next(100, 200)}.{Random.Shared.Next(0, 250)}";
            PeerAddress = IPAddress.Parse(net + ".2");
            Ip($"netns add {_name}");
            Ip($"link add {_veth} mtu 1500 type veth peer name {_veth}p mtu 1500");
            Ip($"link set {_veth}p netns {_name}");
            Ip($"addr add {net}.1/30 dev {_veth}");
            Ip($"link set {_veth} up");
            Ip($"-n {_name} addr add {net}.2/30 dev {_veth}p");
            Ip($"-n {_name} link set {_veth}p up");
        }

        /// <summary>
        /// Runs the action on a thread moved into the namespace: the sockets it makes live there.
        /// </summary>
        public void RunInside(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using var handle = File.OpenHandle($"/run/netns/{_name}");
                    if (setns((int)handle.DangerousGetHandle(), CLONE_NEWNET) != 0)
                    {
                        throw new InvalidOperationException($"setns failed: {Marshal.GetLastPInvokeError()}");
                    }

                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }

        public void Dispose()
        {
            if (Available)
            {
                Ip($"link del {_veth}");
                Ip($"netns del {_name}");
            }
        }

        private static bool Ip(string arguments)
        {
            try
            {
                using var process = System.Diagnostics.Process.Start("ip", arguments);
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nstype);
    }
}
