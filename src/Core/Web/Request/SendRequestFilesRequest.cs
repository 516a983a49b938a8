using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// RequestId links the attached file paths to one request.
    /// </summary>
    [Serializable]
    public class SendRequestFilesRequest : IRequestData
    {
        public string[] Files { get; set; }
        public int RequestId { get; set; }
    }
}
