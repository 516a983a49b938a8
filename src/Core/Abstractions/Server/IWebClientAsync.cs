namespace Snitch.Core.Abstractions.Server
{
    public interface IWebClientAsync
    {
    }
}
