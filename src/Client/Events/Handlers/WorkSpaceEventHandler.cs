using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    /// <summary>
    /// The peers' work space event; nothing raises it yet.
    /// </summary>
    public delegate Task WorkSpaceEventHandler(object sender, WorkSpaceEventArgs args);
}
