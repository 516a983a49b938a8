using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.Handlers
{
    /// <summary>
    /// The event signature raised when a client disconnects, passing the sender and the disconnect
    /// details.
    /// </summary>
    public delegate void ClientDisconnectedEventHandler(object sender, ClientDisconnectedEventArgs args);
}
