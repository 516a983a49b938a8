using System.Net.NetworkInformation;
using Microsoft.Extensions.Logging;
using Snitch.Client;
using Xunit;

namespace Snitch.Tests.Host;

public class TeredoTests : HostTest
{
    private readonly ListLogger _logger = new ListLogger();

    [Fact]
    public void PrepareTeredoFindsTheAdapter()
    {
        Assert.True(new TeredoManager(_logger).PrepareTeredo());
        Assert.Empty(_logger.Errors);
        // The check disables Teredo again.
        Assert.DoesNotContain(NetworkInterface.GetAllNetworkInterfaces(), n => n.Name.Contains("Teredo"));
    }

    [Fact]
    public void PrepareTeredoFailsWithoutTheAdapter()
    {
        File.Delete(Path.Combine(HostDir, "teredo-adapter"));

        Assert.False(new TeredoManager(_logger).PrepareTeredo());
        Assert.Contains("Teredo Interface not found", _logger.Errors);
        Assert.Contains("Reinstallation of Teredo failed. Closing the application ...", _logger.Errors);
        // Built without a logger, it reports the failure all the same.
        Assert.False(new TeredoManager().PrepareTeredo());
    }

    private class ListLogger : ILogger
    {
        public readonly List<string> Errors = new List<string>();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel >= LogLevel.Error)
            {
                Errors.Add(formatter(state, exception));
            }
        }
    }
}
