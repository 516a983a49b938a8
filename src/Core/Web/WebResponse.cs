using System.Runtime.Serialization;
using BinaryPack;
using Snitch.Core.Web.Response;

namespace Snitch.Core.Web
{
    /// <summary>
    /// A reply: its payload and the id of the request it answers. Exception is set on this side
    /// only (timeouts, send errors) and is never sent.
    /// </summary>
    [Serializable]
    public class WebResponse
    {
        public WebResponse()
        {
        }

        public WebResponse(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; set; }
        [IgnoreDataMember]
        public Exception Exception { get; set; }
        public Guid CallingRequestId { get; set; }
        /// <summary>
        /// False: no reply is sent back.
        /// </summary>
        public bool NeedAnswer { get; set; } = true;
        /// <summary>
        /// The reply goes out as a packet of its own instead of being batched.
        /// </summary>
        public bool FastAnswer { get; set; }

        /// <summary>
        /// A failed response: the exception for a caller on this side, and as Data a response with
        /// Ok false and the message, which a remote caller reads as its ErrorString.
        /// </summary>
        public static WebResponse GetFailed(Exception exception, Guid requestId)
        {
            return new WebResponse
            {
                Exception = exception,
                CallingRequestId = requestId,
                Data = BinaryConverter.Serialize(new OkResponse { Ok = false, ErrorString = exception?.Message })
            };
        }
    }
}
