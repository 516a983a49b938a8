using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.lers
{
    /// <summary>
    /// The event signature raised when a ping is received, passing the sender and the ping details.
    /// </summary>
    public delegate void PingedEventler(object sender, PingedEventArgs args);

}
