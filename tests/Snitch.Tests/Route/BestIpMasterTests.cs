using System.Diagnostics;
using System.Net;
using Microsoft.Extensions.Logging.Abstractions;
using Servers;
using Snitch.Core.Utilities;
using Snitch.Core.Web.Request;
using Snitch.Tests.Transport;
using Xunit;

namespace Snitch.Tests.Route;

/// <summary>
/// BestIpMaster between two peers in network namespaces of the test's own (see RouteNamespaces):
/// the finder runs as the RoutePeer helper inside namespace A, so that IpManager reads A's
/// interfaces and gateway.
/// </summary>
public class BestIpMasterTests : IClassFixture<BestIpMasterTests.RouteNamespaces>
{
    private const string PeerAddress = "10.231.1.2";
    private readonly RouteNamespaces _ns;

    public BestIpMasterTests(RouteNamespaces ns)
    {
        _ns = ns;
    }

    private static RdpSessionInfo ConnectInfo(string localConnectString, string publicAddress, string teredoAddress = null) => new()
    {
        PortString = Dilettante.Shifrovka(RouteNamespaces.PeerPort),
        LocalConnectString = localConnectString,
        ConnectString = Dilettante.Shifrovka(publicAddress),
        MyConnectString = Dilettante.Shifrovka("10.231.9.1"),
        // A peer with no Teredo address sends none.
        TeredoString = teredoAddress == null ? null : Dilettante.Shifrovka(teredoAddress)
    };

    private static string Interfaces(string gateway, params string[] addresses) =>
        Dilettante.Shifrovka(new[] { new LocalInterfacePair { Gateway = gateway, Adrress = addresses.ToList() } });

    [MtuTests.NetnsFact]
    public void WholeRunFindsTheLocalHandshakeAndTeredoRoutes()
    {
        // The peer's interfaces as its own IpManager reports them; A has two interfaces on that
        // gateway, and the local route is still found once.
        var found = _ns.Find(ConnectInfo(_ns.PeerInterfaces, "10.231.9.2", "fd00:231:1::2"), onlyLocal: false);

        Assert.Equal(new[] { "Local 10.231.1.2:17211", "HandShake 10.231.1.2:17211", "Teredo [fd00:231:1::2]:17211" },
            found.Select(x => $"{x.Type} {x.EndPoint}"));
        Assert.All(found, x => Assert.True(x.Delay > 0));
        Assert.Equal(new ushort[] { 1472, 1472, 1452 }, found.Select(x => x.MTU));
    }

    [MtuTests.NetnsFact]
    public void WithoutASharedGatewayOnlyTwoOrFewerAddressesAreTriedAndThoseThatAnswerKept()
    {
        var two = _ns.Find(ConnectInfo(Interfaces("10.231.9.254", PeerAddress, "10.231.1.9"), "10.231.9.2"), onlyLocal: true);
        var three = _ns.Find(ConnectInfo(Interfaces("10.231.9.254", PeerAddress, "10.231.1.8", "10.231.1.9"), "10.231.9.2"), onlyLocal: true);

        Assert.Equal(new[] { "Local 10.231.1.2:17211" }, two.Select(x => $"{x.Type} {x.EndPoint}"));
        Assert.Empty(three);
    }

    [MtuTests.NetnsFact]
    public void SamePublicAddressSkipsTheHandshake()
    {
        Assert.Empty(_ns.Find(ConnectInfo(Interfaces("10.231.9.254"), "10.231.9.1"), onlyLocal: false));
    }

    [Fact]
    public async Task ServerCheckReconnectsToTheCentralServerThatCameBack()
    {
        var core = new HandShakeServer(NullLogger.Instance, 0);
        core.Start();
        var port = core.Port;
        core.Dispose();
        var peer = UdpTransportTests.Peer(port);
        peer.Options.PingDelay = TimeSpan.FromMinutes(1);
        await peer.InitializeAsync();
        try
        {
            await Task.Delay(1500);
            Assert.False(peer.IsConnected);
            core = new HandShakeServer(NullLogger.Instance, port);
            core.Start();

            await new BestIpMaster(NullLogger.Instance, peer, null, 2).ServerCheck();

            Assert.True(peer.IsConnected);
        }
        finally
        {
            peer.Dispose();
            core.Dispose();
        }
    }

    [Fact]
    public void SortListPutsLocalsByDelayThenOneHandshakeThenOneTeredo()
    {
        CandidateIp Candidate(CandidateType type, double delay) => new() { Type = type, Delay = delay };
        var candidates = new List<CandidateIp>
        {
            Candidate(CandidateType.Teredo, 1), Candidate(CandidateType.HandShake, 2), Candidate(CandidateType.Local, 9),
            Candidate(CandidateType.HandShake, 1), Candidate(CandidateType.Local, 3), Candidate(CandidateType.Teredo, 5)
        };
        var sorted = new List<CandidateIp>();

        new BestIpMaster(NullLogger.Instance, null, null, 0).SortList(ref sorted, ref candidates);

        Assert.Equal(new[] { "Local 3", "Local 9", "HandShake 2", "Teredo 1" }, sorted.Select(x => $"{x.Type} {x.Delay}"));
    }

    /// <summary>
    /// Namespaces A and B joined by a veth pair of MTU 1500, both with the default gateway
    /// 10.231.1.254 (nobody holds it; only its address is compared). A is 10.231.1.1 and has a
    /// second interface on the same gateway; B is 10.231.1.2 and fd00:231:1::2 (its Teredo
    /// address) and runs the central handshake stand-in and the peer, known by public id 2.
    /// .NET's Ping on Linux sets no DontFragment for IPv6, so the kernel fragments the big probes;
    /// B takes no IPv6 fragments, as a path that honours DontFragment drops them.
    /// </summary>
    public sealed class RouteNamespaces : IDisposable
    {
        public const int PeerPort = 17211;
        private readonly string _a = $"snitch-route-a-{Environment.ProcessId}";
        private readonly string _b = $"snitch-route-b-{Environment.ProcessId}";
        private readonly Process _peer;

        /// <summary>B's interfaces, Dilettante-encoded, as its IpManager reports them.</summary>
        public string PeerInterfaces { get; }

        public RouteNamespaces()
        {
            if (!MtuTests.VethNamespace.Available)
            {
                return;
            }

            var id = Environment.ProcessId % 100000;
            foreach (var arguments in new[]
            {
                $"netns add {_a}", $"netns add {_b}", $"-n {_b} link set lo up",
                $"link add sra{id} mtu 1500 netns {_a} type veth peer name srb{id} mtu 1500 netns {_b}",
                $"-n {_a} link add srd{id} type veth peer name sre{id}",
                $"-n {_a} addr add 10.231.1.1/24 dev sra{id}", $"-n {_a} addr add fd00:231:1::1/64 dev sra{id} nodad",
                $"-n {_a} addr add 10.231.2.1/24 dev srd{id}",
                $"-n {_b} addr add {PeerAddress}/24 dev srb{id}", $"-n {_b} addr add fd00:231:1::2/64 dev srb{id} nodad",
                $"-n {_a} link set sra{id} up", $"-n {_a} link set srd{id} up", $"-n {_a} link set sre{id} up",
                $"-n {_b} link set srb{id} up",
                $"-n {_a} route add default via 10.231.1.254",
                $"-n {_a} route add default via 10.231.1.254 dev srd{id} onlink metric 200",
                $"-n {_b} route add default via 10.231.1.254",
                $"netns exec {_b} sysctl -q -w net.ipv6.ip6frag_low_thresh=0 net.ipv6.ip6frag_high_thresh=0"
            })
            {
                Run("ip", arguments).WaitForExit();
            }

            // A veth link is up a moment after "link set up", and IpManager takes only links that are up.
            foreach (var link in new[] { $"-n {_a} link show sra{id}", $"-n {_a} link show srd{id}", $"-n {_b} link show srb{id}" })
            {
                for (var i = 0; i < 50 && !Run("ip", link).StandardOutput.ReadToEnd().Contains("state UP"); i++)
                {
                    Thread.Sleep(100);
                }
            }

            _peer = Helper(_b, $"peer {PeerAddress} 17210 {PeerPort} 2");
            PeerInterfaces = _peer.StandardOutput.ReadLine();
        }

        /// <summary>Runs BestIpMaster.FastGetBestUdpIp in A for the peer with public id 2.</summary>
        public List<CandidateIp> Find(RdpSessionInfo connectInfo, bool onlyLocal)
        {
            using var finder = Helper(_a, $"find {PeerAddress} 17210 1 2 {onlyLocal} {Dilettante.Shifrovka(connectInfo)}");
            var output = finder.StandardOutput.ReadToEndAsync();
            if (!finder.WaitForExit(30_000))
            {
                finder.Kill();
            }

            return output.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(' '))
                .Select(x => new CandidateIp { Type = Enum.Parse<CandidateType>(x[0]), EndPoint = IPEndPoint.Parse(x[1]), Delay = double.Parse(x[2]), MTU = ushort.Parse(x[3]) })
                .ToList();
        }

        private static Process Helper(string ns, string arguments) =>
            Run("ip", $"netns exec {ns} {Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet"} {Path.Combine(AppContext.BaseDirectory, "RoutePeer.dll")} {arguments}");

        private static Process Run(string file, string arguments) =>
            Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardInput = true, RedirectStandardOutput = true })!;

        public void Dispose()
        {
            if (_peer != null)
            {
                _peer.StandardInput.Close();
                if (!_peer.WaitForExit(5000))
                {
                    _peer.Kill();
                }

                _peer.Dispose();
                Run("ip", $"netns del {_a}").WaitForExit();
                Run("ip", $"netns del {_b}").WaitForExit();
            }
        }
    }
}
