using Snitch.Core.Abstractions;
using System;
using System.Drawing;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SetDesktopSharedRectRequest : IRequestData {
        public Rectangle Bounds { get; set; }
    }
}
