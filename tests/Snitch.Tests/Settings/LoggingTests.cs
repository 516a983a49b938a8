using Microsoft.Extensions.Logging;
using Snitch.Core.Logging.Events.Args;
using Snitch.Core.Logging.Extensions;
using Snitch.Core.Logging.FileProvider;
using Xunit;

namespace Snitch.Tests.Settings;

public class LoggingTests
{
    private static string LogOnce(FileLoggerOptions options, List<LogMessageEventArgs> raised = null)
    {
        options.LogFilePath = Path.GetTempFileName();
        var provider = new FileLoggerProvider(options);
        if (raised != null)
            provider.OnLogMessage += (_, args) => raised.Add(args);
        using var factory = LoggerFactory.Create(_ => { });
        factory.AddProvider(provider);
        var logger = factory.CreateLogger("Snitch.Tests.Probe");
        using (logger.BeginScope("Outer"))
        using (logger.BeginScope("Inner"))
        {
            logger.LogWarning("hello {Who}", "file");
        }
        // Closed scopes are gone from later lines.
        logger.LogWarning("hello {Who}", "file");
        return File.ReadAllText(options.LogFilePath);
    }

    [Fact]
    public void FileLoggerWritesLevelTimeAndMethodsAsTheFlagsSay()
    {
        var raised = new List<LogMessageEventArgs>();
        var full = LogOnce(new FileLoggerOptions { IsLogMethods = true }, raised);
        Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\] \[Warning\] \[Probe\] \[Outer\]\[Inner\] hello file\r?\n\[[^\]]+\] \[Warning\] \[Probe\] hello file\r?\n$", full);
        Assert.Equal(new[] { LogLevel.Warning, LogLevel.Warning }, raised.Select(x => x.LogLevel));

        var bare = LogOnce(new FileLoggerOptions { IsLogLogLevel = false, IsLogTime = false });
        Assert.Equal("[Probe] hello file" + Environment.NewLine + "[Probe] hello file" + Environment.NewLine, bare);
    }
}
