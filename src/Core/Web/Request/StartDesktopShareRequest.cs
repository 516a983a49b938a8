using Snitch.Core.Abstractions;
using System;


namespace Snitch.Core.Web.Request
{
    /// <summary>
    /// Each Bool flag toggles one shared channel; InitiatorID names who asked for the share.
    /// </summary>
    [Serializable]
    public class StartDesktopShareRequest : IRequestData
    {
        public bool ShareBufferBool { get; set; }
        public bool ShareTextBufferBool { get; set; }
        public bool ShareAudioBool { get; set; }
        public bool NoAskP { get; set; }
        public ulong InitiatorID { get; set; }
        public bool AuthBool { get; set; }
    }
}
