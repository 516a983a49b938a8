using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Carries a single timestamp so the receiver can compare it against its own clock.
    /// </summary>
    [Serializable]
    public class TimeTestRequest : IRequestData
    {
        public DateTime Data { get; set; }
    }
}
