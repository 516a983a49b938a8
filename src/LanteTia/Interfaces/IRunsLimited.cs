namespace LanteTia.Interfaces
{
    /// <summary>
    /// A task that does its work once; WasRunned is set when it has.
    /// </summary>
    public interface IRunsLimited
    {
        bool WasRunned { get; set; }
    }
}
