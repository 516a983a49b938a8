using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Carries two ports plus a session id; all are plain ints with no range check.
    /// </summary>
    [Serializable]
    public class ConnectMeRequest : IRequestData
    {
        public int Port { get; set; }
        public int MagicPort { get; set; }
        public int SessionId { get; set; }
    }
}
