using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Paths are plain strings; CopyLogs and CopyEvents choose what is gathered into TempPath.
    /// </summary>
    [Serializable]
    public class CollectBugReportInfoRequest : IRequestData
    {
        public string TempPath { get; set; }
        public bool CopyLogs { get; set; }
        public bool CopyEvents { get; set; }
        public string ClientLogsPath { get; set; }
    }
}
