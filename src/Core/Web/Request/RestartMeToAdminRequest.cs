using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// WinSessionID selects which Windows session the restart targets.
    /// </summary>
    [Serializable]
    public class RestartMeToAdminRequest : IRequestData
    {

        public int WinSessionID { get; set; }

    }
}
