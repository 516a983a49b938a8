namespace LanteTia.Models
{
    /// <summary>
    /// Payload in Additional for RouteCreator: the route to Destination/Mask (Mask is the prefix
    /// length) through the VPN entry VPNName.
    /// </summary>
    class RouteModel
    {
        public string VPNName { get; set; }
        public string Destination { get; set; }
        public int Mask { get; set; }
        public int Metric { get; set; }
    }
}
