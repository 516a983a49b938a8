namespace Snitch.Core.Abstractions.Client
{
    public interface IApiController
    {
    }
}
