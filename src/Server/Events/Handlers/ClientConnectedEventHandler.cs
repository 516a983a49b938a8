using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.Handlers
{
    /// <summary>
    /// The event signature raised when a client connects; the arguments describe that client.
    /// </summary>
    public delegate void ClientConnectedEventHandler(object sender, ClientConnectedEventArgs args);
}
