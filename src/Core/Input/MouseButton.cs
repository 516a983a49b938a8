using System;

namespace Snitch.Core.Input
{
    /// <summary>
    /// Marked serializable; members are numbered 0 to 5 by position, so new buttons belong at the
    /// end.
    /// </summary>
    [Serializable]
    public enum MouseButton
    {
        /// <summary>
        /// None is 0, so a default-initialized value means no button.
        /// </summary>
        None,
        Left,
        Right,
        Middle,
        XButton1,
        XButton2
    }
}
