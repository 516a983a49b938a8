using System.Net.NetworkInformation;
using System.Text.Json;

namespace LanteTia.Classes
{
    /// <summary>
    /// One hop on the route to Target with its ping statistics, kept across calls.
    /// </summary>
    public class TraceRoute
    {
        private const int MaxHops = 30;
        private const int TimeoutMs = 1000;
        private static readonly byte[] Buffer = new byte[32];

        public int CompId { get; set; }
        public string Target { get; set; }
        public int Hop { get; set; }
        /// <summary>Null when the hop did not answer while the route was traced.</summary>
        public string Address { get; set; }
        public int Sent { get; set; }
        public int Received { get; set; }
        public double LossPercent { get; set; }
        public long LastTime { get; set; }
        public long BestTime { get; set; }
        public long WorstTime { get; set; }
        public double AverageTime { get; set; }
        public DateTime CurrentDate { get; set; }

        /// <summary>
        /// Traces the route to target when tr is empty or holds another target's route, then pings
        /// every hop once and returns the hops with their statistics as JSON.
        /// </summary>
        public static string GetPingTestResult(ref List<TraceRoute> tr, string target, int compId)
        {
            if (tr == null || tr.Count == 0 || tr[0].Target != target)
            {
                tr = GetRoute(target, compId);
            }

            using (var ping = new Ping())
            {
                foreach (var hop in tr)
                {
                    hop.CompId = compId;
                    hop.PingOnce(ping);
                }
            }

            return JsonSerializer.Serialize(tr);
        }

        /// <summary>
        /// ICMP echo with a rising TTL: each router that drops the packet answers with its address,
        /// and the target ends the route.
        /// </summary>
        private static List<TraceRoute> GetRoute(string target, int compId)
        {
            var route = new List<TraceRoute>();
            using (var ping = new Ping())
            {
                for (int ttl = 1; ttl <= MaxHops; ttl++)
                {
                    PingReply reply = ping.Send(target, TimeoutMs, Buffer, new PingOptions(ttl, true));
                    bool answered = reply.Status == IPStatus.Success || reply.Status == IPStatus.TtlExpired;
                    route.Add(new TraceRoute
                    {
                        CompId = compId,
                        Target = target,
                        Hop = ttl,
                        Address = answered ? reply.Address.ToString() : null
                    });

                    if (reply.Status != IPStatus.TtlExpired && reply.Status != IPStatus.TimedOut)
                    {
                        break;
                    }
                }
            }
            return route;
        }

        private void PingOnce(Ping ping)
        {
            Sent++;
            CurrentDate = DateTime.Now;
            PingReply reply = Address == null ? null : ping.Send(Address, TimeoutMs, Buffer);
            if (reply != null && reply.Status == IPStatus.Success)
            {
                LastTime = reply.RoundtripTime;
                BestTime = Received == 0 ? LastTime : Math.Min(BestTime, LastTime);
                WorstTime = Math.Max(WorstTime, LastTime);
                AverageTime = Math.Round((AverageTime * Received + LastTime) / (Received + 1), 2);
                Received++;
            }
            LossPercent = Math.Round((Sent - Received) * 100.0 / Sent, 2);
        }
    }
}
