/*
 * Plain data holder for one persistent IPv4 route row, with every column kept as text.
 */
namespace Snitch.Api.CompInfo.Classes.Routing.IP4Persisted
{
    public class IP4PersistedRouteEntry
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string Destination { get; set; }
        public string Mask { get; set; }
        public string Metric1 { get; set; }
        public string Name { get; set; }
        public string NextHop { get; set; }
    }
}
