/*
 * Holds a typed reply, a cookie token, a success flag and error text.
 */
namespace Snitch.Api.Http
{
    public class ApiResponse<T>
    {
        public T Response { get; set; }
        public string CoockieToken { get; set; }
        public bool Ok { get; set; }
        public string Error { get; set; }
    }
}
