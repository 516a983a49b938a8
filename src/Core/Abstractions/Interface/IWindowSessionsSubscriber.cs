/*
 * Subscribers receive SessionChange with a reason and a numeric session id.
 */
namespace Snitch.Core.Abstractions.Interface
{
    public interface IWindowSessionsSubscriber
    {
        Task SessionChange(SessionChangeReason reason, int session);
    }
    /// <summary>
    /// Members are numbered 1 to 9 and none is 0. default(SessionChangeReason) therefore names no
    /// member.
    /// </summary>
    public enum SessionChangeReason
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9
    }
}
