using Snitch.Core.Abstractions;
using System;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class TurnWLDesktopRequest : IRequestData {
        public int ID { get; set; }
        public string Ip { get; set; }
        public int ClipboardServerPort { get; set; }
    }
}
