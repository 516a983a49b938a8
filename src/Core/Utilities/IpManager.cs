using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Snitch.Core.Utilities
{
    public static class IpManager
    {
        public static IPEndPoint GetEndPoint(string ipv4, int port)
        {
            return new IPEndPoint(IPAddress.Parse(ipv4), port);
        }

        /// <summary>
        /// This machine's working interfaces, loopback left out, each with its IPv4 gateway and
        /// addresses.
        /// </summary>
        public static List<LocalInterfacePair> GetLocalInformation()
        {
            var result = new List<LocalInterfacePair>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                var properties = nic.GetIPProperties();
                var pair = new LocalInterfacePair
                {
                    Gateway = properties.GatewayAddresses
                        .Select(x => x.Address)
                        .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty,
                    Adrress = properties.UnicastAddresses
                        .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(x => x.Address.ToString())
                        .ToList()
                };
                if (pair.Adrress.Count > 0)
                {
                    result.Add(pair);
                }
            }

            return result;
        }
    }
}
