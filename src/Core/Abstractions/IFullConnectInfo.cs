namespace Snitch.Core.Abstractions
{
    /// <summary>
    /// The connect info that the hand and portal requests carry.
    /// </summary>
    public interface IFullConnectInfo : IConnectInfo
    {
    }
}
