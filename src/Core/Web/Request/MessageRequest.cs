using Snitch.Core.Abstractions;
using Snitch.Core.Models;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Routes a Message to peer ToID within the session GuidSession.
    /// </summary>
    [Serializable]
    public class MessageRequest : IRequestData
    {
        public ulong ToID { get; set; }
        public Guid GuidSession { get; set; }
        public Message Message { get; set; }
    }
}
