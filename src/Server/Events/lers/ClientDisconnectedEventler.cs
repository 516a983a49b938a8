using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.lers
{
    /// <summary>
    /// The event signature raised when a client disconnects, passing the sender and the disconnect
    /// details.
    /// </summary>
    public delegate void ClientDisconnectedEventler(object sender, ClientDisconnectedEventArgs args);
}
