namespace Snitch.Core.Input;

[Serializable]
public class InvisibleHandEvent : IKeyEvent, ICloneable
{
    public InvisibleHandEventType Type { get; set; }
    /// <summary>
    /// Defaults to Mouse, so a new mouse event needs no device set.
    /// </summary>
    public override DeviceType DeviceType { get; set; } = DeviceType.Mouse;
    public double PercentX { get; set; } // 0%-100%
    public double PercentY { get; set; } // 0%-100%
    public MouseButton Button { get; set; }
    public int ClickCount { get; set; }
    public int DeltaY { get; set; }

    /// <summary>
    /// Builds a new event field by field; DeviceType comes from the Mouse default.
    /// </summary>
    public object Clone()
    {
        return new InvisibleHandEvent
        {
            Type = Type,
            PercentX = PercentX,
            PercentY = PercentY,
            ClickCount = ClickCount,
            Button = Button
        };
    }
}
