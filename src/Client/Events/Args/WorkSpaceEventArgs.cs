namespace Snitch.Client.Events.Args
{
    public class WorkSpaceEventArgs : EventArgs
    {
    }
}
