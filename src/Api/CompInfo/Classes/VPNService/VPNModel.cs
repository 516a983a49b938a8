/*
 * Describes a VPN connection entry with its credentials and authentication flags, and maps its
 * Type text onto a DotRas RasVpnStrategy.
 */
using DotRas;

namespace Snitch.Api.CompInfo.Classes.VPNService
{
    class VPNModel
    {
        public string Name { get; set; }
        public RasVpnStrategy VpnStrategy { get; set; }
        public string Type { get; set; }
        public string IP { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool RequirePap { get; set; }
        public bool RequireMSChap { get; set; }
        public bool RequireMSChap2 { get; set; }
        public bool CacheCredentials { get; set; }
        public bool RemoteDefaultGateway { get; set; }
        public bool IPv6 { get; set; }
        public bool UsePreSharedKey { get; set; }
        public bool UseLogOnCredentials { get; set; }
        public string preSharedKey { get; set;}

        /// <summary>
        /// Matching is exact and case-sensitive. "SSTP" gives SstpOnly, while "sstp" or any other
        /// text leaves VpnStrategy at its previous value, which for a new instance is the enum's
        /// default.
        /// </summary>
        public void SetStrategy()
        {
            if (Type == "SSTP")
                VpnStrategy = RasVpnStrategy.SstpOnly;
            if (Type == "L2TP")
                VpnStrategy = RasVpnStrategy.L2tpOnly;
            if (Type == "PPTP")
                VpnStrategy = RasVpnStrategy.PptpOnly;
        }
    }
}
