using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.Handlers
{
    /// <summary>
    /// The event signature raised when a ping is received, passing the sender and the ping details.
    /// </summary>
    public delegate void PingedEventHandler(object sender, PingedEventArgs args);

}
