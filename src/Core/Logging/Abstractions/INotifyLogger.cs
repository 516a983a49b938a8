using Snitch.Core.Logging.Events.Handlers;

namespace Snitch.Core.Logging.Abstractions
{
    /// <summary>
    /// Lets a component expose log output as events, so a subscriber can show or forward it.
    /// </summary>
    public interface INotifyLogger
    {
        /// <summary>
        /// Raised once per log message; stays null until something subscribes.
        /// </summary>
        public event LogMessageEventHandler OnMessage;
    }
}
