/*
 * Extension methods that wrap console or file logger options in their provider and register that
 * provider with an ILoggerFactory, so loggers from that factory also write through it.
 */
using Microsoft.Extensions.Logging;
using Snitch.Core.Logging.ConsoleProvider;
using Snitch.Core.Logging.FileProvider;

namespace Snitch.Core.Logging.Extensions
{
    public static class LoggerFactoryEx
    {
        public static void AddConsoleProvider(this ILoggerFactory loggerFactory, ConsoleLoggerOptions options)
        {
            var provider = new ConsoleLoggerProvider(options);
            loggerFactory.AddProvider(provider);
        }

        public static void AddFileProvider(this ILoggerFactory loggerFactory, FileLoggerOptions options)
        {
            var provider = new FileLoggerProvider(options);
            loggerFactory.AddProvider(provider);
        }
    }
}
