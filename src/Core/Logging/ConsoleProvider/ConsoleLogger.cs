using Microsoft.Extensions.Logging;

namespace Snitch.Core.Logging.ConsoleProvider;

/// <summary>
/// Writes each message to the console as one line.
/// </summary>
public class ConsoleLogger : ILogger
{
    private readonly string _categoryName;
    private readonly ConsoleLoggerOptions _options;

    public ConsoleLogger(string categoryName, ConsoleLoggerOptions options)
    {
        _categoryName = categoryName;
        _options = options;
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        return new ConsoleScope(state?.ToString());
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return logLevel != LogLevel.None;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var line = "";
        if (_options.IsLogTime)
        {
            line += $"[{DateTime.Now:HH:mm:ss.fff}] ";
        }
        if (_options.IsLogLogLevel)
        {
            line += $"[{logLevel}] ";
        }
        line += $"[{LoggerHelper.GetClassNameOnly(_categoryName)}] " + formatter(state, exception);
        if (exception != null)
        {
            line += Environment.NewLine + exception;
        }

        Console.WriteLine(line);
    }
}
