namespace LanteTia.Interfaces
{
    /// <summary>
    /// Held by the action tasks as FileGetter; none of them calls a member of it.
    /// </summary>
    public interface IFileGetter
    {
    }
}
