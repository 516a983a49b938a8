using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Envelope for a nested request: RequestType says how to read the raw RequestData bytes.
    /// </summary>
    [Serializable]
    public class ToWorkerHSRequest : IRequestData
    {
        public byte[] RequestData { get; set; }
        public ushort RequestType { get; set; }
        public int WinSessionID { get; set; }
    }
}
