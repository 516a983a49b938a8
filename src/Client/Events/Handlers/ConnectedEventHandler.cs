using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    /// <summary>
    /// Raised by a peer's ping loop when the link comes up (only on the change). Awaited by the raiser.
    /// </summary>
    public delegate Task ConnectedEventHandler(object sender, ConnectedEventArgs args);
}
