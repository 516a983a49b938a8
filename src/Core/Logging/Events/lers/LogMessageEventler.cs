using Snitch.Core.Logging.Events.Args;

namespace Snitch.Core.Logging.Events.lers
{
    /// <summary>
    /// The event signature for log messages, taking the sender and the message arguments.
    /// </summary>
    public delegate void LogMessageEventler(object sender, LogMessageEventArgs args);
}
