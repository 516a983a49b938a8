using Snitch.Client.Events.Args;

namespace Snitch.Client.Events.Handlers
{
    public delegate Task WorkSpaceEventler(object sender, WorkSpaceEventArgs args);
}
