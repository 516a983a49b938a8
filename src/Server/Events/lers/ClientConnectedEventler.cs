using Snitch.Server.Events.Args;

namespace Snitch.Server.Events.lers
{
    /// <summary>
    /// The event signature raised when a client connects; the arguments describe that client.
    /// </summary>
    public delegate void ClientConnectedEventler(object sender, ClientConnectedEventArgs args);
}
