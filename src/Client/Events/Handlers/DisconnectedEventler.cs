using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    public delegate Task DisconnectedEventler(object sender, DisconnectedEventArgs args);
}
