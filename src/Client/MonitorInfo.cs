using System.Drawing;

namespace Snitch.Client;

[Serializable]
public class MonitorInfo
{
    public string Name { get; set; }
    public int SourceId { get; set; }
    public string DeviceId { get; set; }
    public string DevicePath { get; set; }
    /// <summary>
    /// Both rectangles use System.Drawing integer pixel coordinates.
    /// </summary>
    public Rectangle Bounds { get; set; }
    public Rectangle WorkingArea { get; set; }
    public bool IsPrimary { get; set; }
}
