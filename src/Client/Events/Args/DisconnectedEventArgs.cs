namespace Snitch.Client.Events.Args
{
    public class DisconnectedEventArgs : EventArgs
    {
    }
}
