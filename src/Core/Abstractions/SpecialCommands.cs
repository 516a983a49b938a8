namespace Snitch.Core.Abstractions
{
    /// <summary>
    /// The commands a viewer sends to the shared desktop's side.
    /// </summary>
    public enum SpecialCommands
    {
    }
}
