using Microsoft.Extensions.Logging;

namespace Snitch.Core.Logging.ConsoleProvider;

/// <summary>
/// Defines a provider for configuring and creating <see cref="Microsoft.Extensions.Logging.ILogger"/> instances.
/// </summary>
public class ConsoleLoggerProvider : ILoggerProvider
{
    /// <summary>
    /// Shared by every logger this provider creates, so one options object configures all
    /// categories.
    /// </summary>
    private readonly ConsoleLoggerOptions _options;

    public ConsoleLoggerProvider(ConsoleLoggerOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Releasing unused resources or performing other cleanup operations before Garbage Collection
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Creates a new <see cref="Microsoft.Extensions.Logging.ILogger"/> instance.
    /// </summary>
    /// <param name="categoryName">The category name for messages produced by the logger.</param>
    /// <returns>The <see cref="Microsoft.Extensions.Logging.ILogger"/> instance.</returns>
    public ILogger CreateLogger(string categoryName)
    {
        // A new logger is built on each call; nothing is cached per category name.
        return new ConsoleLogger(categoryName, _options);
    }
}
