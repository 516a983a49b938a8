using Microsoft.Extensions.Logging;
using Snitch.Core.Logging.Abstractions;
using Snitch.Core.Logging.Events.Args;
using Snitch.Core.Logging.Events.Handlers;
using System;
using System.IO;

namespace Snitch.Core.Logging.FileProvider
{
    /// <summary>
    /// Пишет каждое сообщение строкой в файл LogFilePath и сообщает о нём через OnMessage.
    /// </summary>
    public class FileLogger : ILogger, INotifyLogger
    {
        /// <summary>
        /// One lock for every logger, since all categories may share one file.
        /// </summary>
        private static readonly object _fileLock = new object();

        private readonly string _categoryName;
        private readonly FileLoggerOptions _options;

        public FileLogger(string categoryName, FileLoggerOptions options)
        {
            _categoryName = categoryName;
            _options = options;
        }

        public event LogMessageEventHandler OnMessage;

        public IDisposable BeginScope<TState>(TState state)
        {
            return new FileScope(state?.ToString());
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            var message = formatter(state, exception);
            if (exception != null)
                message += Environment.NewLine + exception;

            var model = LoggerHelper.ToLogMessageModel(message, logLevel, _categoryName, FileScope.Scopes, DateTime.Now);

            var line = "";
            if (_options.IsLogTime)
                line += $"[{model.LogTime:yyyy-MM-dd HH:mm:ss.fff}] ";
            if (_options.IsLogLogLevel)
                line += $"[{model.LogLevel}] ";
            line += $"[{model.ClassNameOnly}] ";
            if (_options.IsLogMethods && model.MethodsSequence.Count > 0)
                line += $"[{string.Join("][", model.MethodsSequence)}] ";
            line += model.LogMessage;

            lock (_fileLock)
            {
                File.AppendAllText(_options.LogFilePath, line + Environment.NewLine);
            }

            OnMessage?.Invoke(this, new LogMessageEventArgs() { LogLevel = logLevel, Message = line });
        }
    }
}
