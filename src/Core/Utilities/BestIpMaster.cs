using Microsoft.Extensions.Logging;
using Snitch.Core.Abstractions;
using Snitch.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;


namespace Snitch.Core.Utilities
{
    /// <summary>
    /// Probes the possible routes to a peer and ranks the ones that answer. Candidates is rebuilt
    /// on each call, so concurrent calls on one instance interfere.
    /// </summary>
    public class BestIpMaster
    {
        private List<CandidateIp> Candidates;
        private ILogger Logger { get; set; }
        private PortalServer Server { get; set; }
        public IConnectInfo ConnectInfo { get; set; }
        private ulong TargetPublicID { get; set; }

        public BestIpMaster(ILogger logger, PortalServer server, IConnectInfo data, ulong targetPublicID)
        {
            Logger = logger;
            Server = server;
            ConnectInfo = data;
            TargetPublicID = targetPublicID;
        }
        /// <summary>
        /// Order matters: local endpoints first, then Teredo, then a server reconnect check, and
        /// the handshake last because it needs the server connected.
        /// </summary>
        public async Task<List<CandidateIp>> FastGetBestUdpIp(bool OnlyLocal = false)
        {
            Logger.LogDebug("start FastGetBestUdpIp ");
            Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
            // The port, the local and remote interface lists and the addresses all arrive encoded
            // and are decoded here.
            int Port = Dilettante.DeShifrovka<int>(ConnectInfo.PortString);

            List<LocalInterfacePair> LocalInformation = IpManager.GetLocalInformation().ToList();
            List<LocalInterfacePair> FarLocalInformation = Dilettante.DeShifrovka<LocalInterfacePair[]>(ConnectInfo.LocalConnectString).ToList();
            string MyPublicAddress = Dilettante.DeShifrovka<string>(ConnectInfo.MyConnectString);
            string PublicAddress = Dilettante.DeShifrovka<string>(ConnectInfo.ConnectString);
            string TeredoAddress = Dilettante.DeShifrovka<string>(ConnectInfo.TeredoString);

            List<CandidateIp> FinalList = new List<CandidateIp>();
            List<CandidateIp> TempLocalCandate = new List<CandidateIp>();
            Candidates = new List<CandidateIp>();
            List<string> AllLocalAddresses = new List<string>();

            // A remote address counts as local only when its interface shares a gateway with one
            // of ours; it is added once, however many of ours share that gateway.
            foreach (var info in FarLocalInformation)
            {
                if (!string.IsNullOrWhiteSpace(info.Gateway))
                {
                    foreach (var mine in LocalInformation.Where(x => !string.IsNullOrWhiteSpace(x.Gateway)))
                    {
                        if (info.Gateway == mine.Gateway)
                        {
                            foreach (var adr in info.Adrress)
                            {
                                TempLocalCandate.Add(new CandidateIp() { EndPoint = new IPEndPoint(IPAddress.Parse(adr), Port), Type = CandidateType.Local });
                            }
                            break;
                        }
                    }
                }
                foreach (var adr in info.Adrress)
                {
                    AllLocalAddresses.Add(adr);
                }
            }
            Logger.LogInformation($"TempLocalCandate count: {TempLocalCandate.Count}");
            Logger.LogInformation($"AllLocalAddresses count: {AllLocalAddresses.Count}");
            // With no shared gateway, all remote addresses are still tried, but only when there
            // are at most two of them, which caps the probing cost.
            if (TempLocalCandate.Count == 0 && AllLocalAddresses.Count <= 2)
            {
                foreach (var adr in AllLocalAddresses)
                {
                    TempLocalCandate.Add(new CandidateIp() { EndPoint = new IPEndPoint(IPAddress.Parse(adr), Port), Type = CandidateType.Local });
                }
            }
            foreach (var item in TempLocalCandate)
            {
                Logger.LogDebug("start PingAndTest TempLocalCandate List");
                Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
                await PingAndTest(item, Server);
                // Each probe is followed by a 100 ms pause, spacing the tests apart.
                await Task.Delay(100);
            }
            Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
            if (!OnlyLocal)
            {
                Logger.LogDebug("start TeredoTest");
                await TeredoTest(Port, TeredoAddress);
                Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
                Logger.LogDebug("start ServerCheck");
                await ServerCheck();
                Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
                Logger.LogDebug("start HandShakeTest");
                await HandShakeTest(PublicAddress, MyPublicAddress);
                Logger.LogInformation($"Server isConnected: {Server.IsConnected}");
            }
            // Only candidates that passed ping, speed and MTU tests reach Candidates.
            SortList(ref FinalList, ref Candidates);
            return FinalList;
        }


        /// <summary>
        /// TempLocalCandate is never filled here, so no local probes run. Teredo is skipped when
        /// there is no Teredo string, and the reconnect happens only when restart is set.
        /// </summary>
        public async Task<List<CandidateIp>> AssuranceGetBestUdpIp(bool OnlyLocal = false, bool restart = true)
        {
            Logger.LogDebug("start AssuranceGetBestUdpIp ");
            int Port = Dilettante.DeShifrovka<int>(ConnectInfo.PortString);
            List<LocalInterfacePair> LocalInformation = IpManager.GetLocalInformation().ToList();
            List<LocalInterfacePair> FarLocalInformation = Dilettante.DeShifrovka<LocalInterfacePair[]>(ConnectInfo.LocalConnectString).ToList();
            string MyPublicAddress = Dilettante.DeShifrovka<string>(ConnectInfo.MyConnectString);

            List<CandidateIp> FinalList = new List<CandidateIp>();
            List<CandidateIp> TempLocalCandate = new List<CandidateIp>();
            Candidates = new List<CandidateIp>();
            List<string> AllLocalAddresses = new List<string>();

            foreach (var info in FarLocalInformation)
            {
                foreach (var adr in info.Adrress)
                {
                    AllLocalAddresses.Add(adr);
                }
            }
            foreach (var item in TempLocalCandate)
            {
                await PingAndTest(item, Server);
                await Task.Delay(100);
            }
            if (!OnlyLocal)
            {
                if (ConnectInfo.TeredoString != null)
                {
                    string TeredoAddress = Dilettante.DeShifrovka<string>(ConnectInfo.TeredoString);
                    await TeredoTest(Port, TeredoAddress);
                }
                if (restart)
                {
                    await ServerCheck();
                }

                string PublicAddress = Dilettante.DeShifrovka<string>(ConnectInfo.ConnectString);
                await HandShakeTest(PublicAddress, MyPublicAddress);

            }
            SortList(ref FinalList, ref Candidates);
            return FinalList;
        }

        /// <summary>
        /// Waits up to about 2 s (20 × 100 ms) for the server connection, then restarts the socket
        /// once and waits up to 2 s again. It returns whether or not the connection came back.
        /// </summary>
        public async Task ServerCheck()
        {
            var timerbreak = 0;
            while (timerbreak < 20)
            {
                if (Server.IsConnected)
                {
                    break;
                }
                await Task.Delay(100);
                timerbreak++;
            }
            if (!Server.IsConnected)
            {
                Server.RestartSocket();
                timerbreak = 0;
                while (timerbreak < 20)
                {
                    if (Server.IsConnected)
                    {
                        break;
                    }
                    await Task.Delay(100);
                    timerbreak++;
                }
            }
        }

        /// <summary>
        /// Single candidate is returned as is. Otherwise local candidates go first, ordered by
        /// Delay, then at most one handshake and one Teredo candidate. Extra handshake or Teredo
        /// entries are dropped.
        /// </summary>
        public void SortList(ref List<CandidateIp> FinalList, ref List<CandidateIp> Candidates)
        {
            if (Candidates.Count > 0)
            {
                if (Candidates.Count == 1)
                {
                    FinalList.Add(Candidates[0]);
                }
                else
                {
                    var localcandiates = Candidates.FindAll(Candidate => Candidate.Type == CandidateType.Local);
                    if (localcandiates.Count > 0)
                    {
                        localcandiates = localcandiates.OrderBy(n => n.Delay).ToList();
                        FinalList.AddRange(localcandiates);
                    }
                    var handshakecandiate = Candidates.Find(Candidate => Candidate.Type == CandidateType.HandShake);
                    if (handshakecandiate != null)
                    {
                        FinalList.Add(handshakecandiate);
                    }
                    var tereocandiate = Candidates.Find(Candidate => Candidate.Type == CandidateType.Teredo);
                    if (tereocandiate != null)
                    {
                        FinalList.Add(tereocandiate);
                    }
                }
            }
        }



        public async Task TeredoTest(int Port, string TeredoAddress)
        {
            if (!string.IsNullOrEmpty(TeredoAddress))
            {
                var candidate = new CandidateIp()
                {
                    EndPoint = new IPEndPoint(IPAddress.Parse(TeredoAddress), Port),
                    Type = CandidateType.Teredo
                };
                await PingAndTest(candidate, Server);
            }
        }
        /// <summary>
        /// Tries the peer's public address as a direct route only when it is neither one of its
        /// local addresses nor our own public address.
        /// </summary>
        public async Task DirectlyTest(List<string> AllLocalAddresses, int Port, string MyPublicAddress, string PublicAddress)
        {
            if (!AllLocalAddresses.Contains(PublicAddress) && PublicAddress != MyPublicAddress)
            {
                var candidate = new CandidateIp()
                {
                    EndPoint = new IPEndPoint(IPAddress.Parse(PublicAddress), Port),
                    Type = CandidateType.Local
                };
                await PingAndTest(candidate, Server);
            }
        }
        /// <summary>
        /// The handshake asks the server for the peer's endpoint, so it needs a live connection and
        /// different public addresses, meaning the peer is behind another NAT.
        /// </summary>
        public async Task HandShakeTest(string PublicAddress, string MyPublicAddress)
        {
            if (Server.IsConnected && MyPublicAddress != PublicAddress)
            {
                var result = await Server.SendUdpHandShakeRequest(TargetPublicID, false);
                if (result.IsSuccess)
                {
                    var candidate = new CandidateIp()
                    {
                        EndPoint = result.Value,
                        Type = CandidateType.HandShake
                    };
                    await PingAndTest(candidate, Server);
                }
            }
        }
        /// <summary>
        /// A candidate is kept only if the ping, speed and MTU tests all pass, in that order. A
        /// failure or exception leaves it out and is only logged.
        /// </summary>
        private async Task PingAndTest(CandidateIp candidate, PortalServer Server)
        {
            try
            {
                if (await Server.FastPing(candidate.EndPoint))
                {
                    var speedResult = await Server.SpeedTest(candidate.EndPoint);
                    if (speedResult.IsSuccess)
                    {
                        candidate.Delay = speedResult.Value;
                        var mtuResult = await Server.MtuTest(candidate.EndPoint, false);
                        if (mtuResult.IsSuccess)
                        {
                            candidate.MTU = mtuResult.Value;
                            Candidates.Add(candidate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("PingAndTest fail: " + ex.Message + " StackTrace:" + ex.StackTrace);
            }

        }
        /// <summary>
        /// Finds the largest ping payload that gets through with DontFragment set. It sends every
        /// probe twice, and one reply is enough. It steps down by 100 from 1600, then up by 10
        /// after the first success, then by 1 after a failure. Example: 1500 ok, 1510 fails, back
        /// to 1500, then 1501 fails and 1500 is returned.
        /// </summary>
        public static async Task<Result<ushort>> MtuPingTest(IPAddress targetAddress)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    PingOptions options = new PingOptions();
                    options.DontFragment = true;
                    int timeout = 500;
                    byte[] tinybuffer = new byte[32];
                    // Send blocks the calling thread for up to the 500 ms timeout, even though the
                    // method is async.
                    PingReply fisrtReply1 = pingSender.Send(targetAddress, timeout, tinybuffer, options);
                    await Task.Delay(10);
                    PingReply fisrtReply2 = pingSender.Send(targetAddress, timeout, tinybuffer, options);
                    if (fisrtReply1 == null && fisrtReply2 == null)
                    {
                        return Result.Fail<ushort>("Cant Ping");
                    }
                    if (fisrtReply1.Status != IPStatus.Success && fisrtReply2.Status != IPStatus.Success)
                    {
                        return Result.Fail<ushort>("Cant Ping");
                    }
                    // 576 is the fallback result when no probe at 576 or above succeeds.
                    ushort MTU = 576;
                    int CurrentSize = 1600;
                    bool Done = false;
                    int step = -100;
                    while (!Done)
                    {
                        CurrentSize += step;
                        // Stops at the lower bound, so the result is never under 576 unless no
                        // probe succeeded, in which case 576 is returned anyway.
                        if (CurrentSize < 576)
                        {
                            break;
                        }
                        byte[] buffer = new byte[CurrentSize];
                        PingReply reply1 = pingSender.Send(targetAddress, timeout, buffer, options);
                        await Task.Delay(10);
                        PingReply reply2 = pingSender.Send(targetAddress, timeout, buffer, options);
                        if (reply1 != null || reply2 != null)
                        {
                            if (reply1.Status == IPStatus.Success || reply2.Status == IPStatus.Success)
                            {
                                MTU = (ushort)CurrentSize;
                                if (step == -100)
                                {
                                    step = 10;
                                }
                            }
                            else
                            {
                                if (step == 1)
                                {
                                    Done = true;
                                    break;
                                }
                                else if (step == 10)
                                {
                                    CurrentSize -= step;
                                    step = 1;
                                }

                            }
                        }
                        else
                        {
                            if (step == 1)
                            {
                                Done = true;
                                break;
                            }
                            else if (step == 10)
                            {
                                CurrentSize -= step;
                                step = 1;
                            }
                        }
                    }
                    return Result.Ok<ushort>(MTU);
                }
            }
            catch (Exception x)
            {
                return Result.Fail<ushort>(x.Message);
            }

        }
    }
}
