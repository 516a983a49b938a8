using Wizard.Win32.User32;

namespace Snitch.Core.Input;
[Serializable]
public class KeyboardEvent : IKeyEvent
{
    /// <summary>
    /// No initializer here, so it stays at the enum's zero value unless set.
    /// </summary>
    public override DeviceType DeviceType { get; set; }

    public VirtualKey Key { get; set; }

    public KeyboardEventType Type { get; set; }


    public bool IsRepeat { get; set; }
}
