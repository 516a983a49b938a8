namespace Snitch.Core.Logging.ConsoleProvider;

[Serializable]
public class ConsoleLoggerOptions
{
    public bool IsLogLogLevel { get; set; } = true;
    public bool IsLogTime { get; set; } = true;
}
