using System;

namespace Snitch.Core.Input
{
    /// <summary>
    /// Marked serializable, so members are stored by their numeric value; reordering them changes
    /// what stored data decodes to.
    /// </summary>
    [Serializable]
    public enum KeyboardEventType
    {
        /// <summary>
        /// Down is 0, so it is the value of a default-initialized field.
        /// </summary>
        Down,
        Up,
        KeyStatesUp
    }
}
