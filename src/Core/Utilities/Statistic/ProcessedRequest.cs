using Snitch.Core.Web;

namespace Snitch.Core.Utilities.Statistic
{
    /// <summary>
    /// One sent or read packet for the traffic statistics: its type and its size in bytes.
    /// </summary>
    public class ProcessedRequest
    {
        public RequestMarkEnum Name { get; set; }
        public ushort Size { get; set; }
    }
}
