using Snitch.Core.Logging.Events.Args;

namespace Snitch.Core.Logging.Events.Handlers
{
    /// <summary>
    /// The event signature for log messages, taking the sender and the message arguments.
    /// </summary>
    public delegate void LogMessageEventHandler(object sender, LogMessageEventArgs args);
}
