using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    /// <summary>
    /// Raised by a peer's ping loop when the link goes down (only on the change). Awaited by the raiser.
    /// </summary>
    public delegate Task DisconnectedEventHandler(object sender, DisconnectedEventArgs args);
}
