namespace Snitch.Core.Input;

/// <summary>
/// Base for input events; subclasses override DeviceType to tag the source device.
/// </summary>
[Serializable]
public class IKeyEvent
{
    public virtual DeviceType DeviceType { get; set; }
}
