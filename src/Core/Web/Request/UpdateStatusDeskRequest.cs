using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Carries the new desk status to apply.
    /// </summary>
    [Serializable]
    public class UpdateStatusDeskRequest : IRequestData
    {
        public StatusDesk StatusDesk { get; set; }
    }
}
