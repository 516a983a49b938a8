/*
 * Data holder for one IPv4 routing table row: addresses as IPAddress, and the interface,
 * forwarding and metric values as integers.
 */
using System.Net;

namespace Snitch.Api.CompInfo.Classes.Routing.Ip4Route
{
    public class Ip4RouteEntry
    {
        public IPAddress DestinationIP { get; set; }

        public IPAddress SubnetMask { get; set; }

        public IPAddress GatewayIP { get; set; }

        public int InterfaceIndex { get; set; }

        public int ForwardType { get; set; }

        public int ForwardProtocol { get; set; }

        public int ForwardAge { get; set; }

        public int Metric { get; set; }
    }
}
