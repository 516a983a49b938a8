namespace Snitch.Core.Abstractions
{
    /// <summary>
    /// Marks the messages that carry a refusal.
    /// </summary>
    public interface IRejectInfo
    {
    }
}
