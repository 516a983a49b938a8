namespace LanteTia.Models
{
    /// <summary>
    /// The outcome of an action task, as text for the server.
    /// </summary>
    public class TaskResponse
    {
        public string Response { get; set; }
    }
}
