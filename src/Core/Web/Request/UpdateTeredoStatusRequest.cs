using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Teredo status is sent as free text, not an enum.
    /// </summary>
    [Serializable]
    public class UpdateTeredoStatusRequest : IRequestData
    {
        public string Status { get; set; }
    }
}
