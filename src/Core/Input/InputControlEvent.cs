/*
 * Serializable input enums with no explicit values, so Move and Keyboard are 0, the default.
 */
namespace Snitch.Core.Input
{
    [Serializable]
    public enum InvisibleHandEventType
    {
        Move,
        Down,
        Up,
        Wheel
    }

    [Serializable]
    public enum DeviceType
    {
        Keyboard,
        Mouse
    }
}
