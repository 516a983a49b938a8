using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Marker message with no payload; the request type alone carries the meaning.
    /// </summary>
    [Serializable]
    public class SupportAuthorizationApiRequest : IRequestData
    {

    }
}
