namespace Snitch.Client
{
    public class SnitchEventHandler
    {
    }
}
