/*
 * Creates a FileLogger for each category with the shared options and hooks the provider's
 * OnLogMessage handlers into that logger's OnMessage event.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Snitch.Core.Logging.Events;
using Snitch.Core.Logging.Events.Handlers;

namespace Snitch.Core.Logging.FileProvider
{
    public class FileLoggerProvider: ILoggerProvider
    {
        private readonly FileLoggerOptions _options;

        public FileLoggerProvider(FileLoggerOptions options) 
        {
            _options = options;
        }

        public event LogMessageEventHandler OnLogMessage;

        public void Dispose()
        {
            
        }

        public ILogger CreateLogger(string categoryName)
        {
            var newLogger = new FileLogger(categoryName, _options);
            // Adds only the handlers subscribed at this moment; handlers added to OnLogMessage
            // later reach only loggers created after them.
            newLogger.OnMessage += OnLogMessage;
            return newLogger;
        }
    }
}
