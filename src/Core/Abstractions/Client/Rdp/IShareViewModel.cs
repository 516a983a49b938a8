/*
 * Declares the state shown while a desktop is shared: the connected name and ID, online status,
 * buffer, audio and auth flags, and the initiator ID. It also declares stopping a session by
 * initiator and adding a viewer.
 */
namespace Snitch.Core.Abstractions.Client.Rdp
{
    public interface IShareViewModel
    {
        string ConnectedName { get; set; }
        string ConnectedID { get; set; }
        bool Online { get; set; }
        bool ShareBufferBool { get; set; }
        bool ShareAudioBool { get; set; }
        ulong InitiatorID { get; set; }
        bool AuthBool { get; set; }

        Task StopSession(ulong InitiatorID);
        Task NewViewer(ulong iD);
    }
}
