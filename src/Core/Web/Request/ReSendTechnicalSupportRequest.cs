using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// RequestPath and Files are passed as given; Files may be null or empty.
    /// </summary>
    [Serializable]
    public class ReSendTechnicalSupportRequest : IRequestData
    {
        public string RequestPath { get; set; }
        public string[] Files { get; set; }
    }
}
