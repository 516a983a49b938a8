namespace Snitch.Client.Events.Args
{
    public class ConnectedEventArgs : EventArgs
    {
    }
}
