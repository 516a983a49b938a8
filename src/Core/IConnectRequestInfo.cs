namespace Snitch.Core
{
    /// <summary>
    /// Marks the details that come with a connect request.
    /// </summary>
    public interface IConnectRequestInfo
    {
    }
}
