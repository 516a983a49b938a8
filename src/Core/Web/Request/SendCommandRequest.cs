using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SendCommandRequest : IRequestData {
        public SpecialCommands Command { get; set; }
        /// <summary>
        /// -1 is the default when no Windows session is specified.
        /// </summary>
        public int WinSessionId { get; set; } = -1;
    }
}
