namespace LanteTia.Interfaces
{
    /// <summary>
    /// A task that takes its parameters (a target, a server or a JSON payload) from the task list's
    /// Additional text.
    /// </summary>
    public interface IUseAdditional
    {
        string Additional { get; set; }
    }
}
