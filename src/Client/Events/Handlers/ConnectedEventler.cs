using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    public delegate Task ConnectedEventler(object sender, ConnectedEventArgs args);
}
