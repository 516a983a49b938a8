/*
 * Serializable settings for the file logger; by default level and time are on, methods are off,
 * and the path is Logs.txt.
 */
using System;

namespace Snitch.Core.Logging.FileProvider
{
    [Serializable]
    public class FileLoggerOptions
    {
        public bool IsLogMethods { get; set; }
        public bool IsLogLogLevel { get; set; } = true;
        public bool IsLogTime { get; set; } = true;
        public string LogFilePath { get; set; } = $"Logs.txt";
    }
}
