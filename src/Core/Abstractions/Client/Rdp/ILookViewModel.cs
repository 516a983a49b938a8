/*
 * Declares the viewer side of a remote session. It looks to a portal, collects frames in a sorted
 * queue, takes clipboard transactions pack by pack, and sends mouse, keyboard and special commands
 * back. Its lock objects and counters are exposed as properties, so code outside the
 * implementation can take the same locks.
 */
using Snitch.Core.NClipboard;
using Snitch.Core.Video;

namespace Snitch.Core.Abstractions.Client.Rdp
{
    public interface ILookViewModel
    {
        bool BExit { get; set; }
        bool IKnown { get; set; }
        bool ShareBufferBool { get; set; }
        /// <summary>
        /// Frames are kept in ascending order of their uint key. SortedDictionary is not
        /// thread-safe, and QueueLock is the lock object exposed beside it.
        /// </summary>
        SortedDictionary<uint, Frame> FrameQueue { get; set; }
        object QueueLock { get; set; }
        /// <summary>
        /// DoubleFrameCounter and CatchChunkCounter each sit next to a lock object of matching
        /// name, and both are settable from outside.
        /// </summary>
        object DoubleFrameLock { get; set; }
        int DoubleFrameCounter { get; set; }
        object CatchChunkLock { get; set; }
        int CatchChunkCounter { get; set; }

        /// <summary>
        /// Переключиться в режим подключения к Порталу
        /// </summary>
        Task Disconnect();

        /// <summary>
        /// Отправка специальных команд Серверу
        /// </summary>
        Task SendCommand(SpecialCommands command);
        Task ScreenshotCommand();
        Task SetDesktopCount(short count);
        Task StartClipboardGet(ClipboardInfo transactionInfo);
        Task<bool> CatchClipboardPack(ClipboardPack pack, Guid transactionGuid);
        Task<bool> CheckGuidClipboard(Guid transactionGuid);
        /// <summary>
        /// With endTransaction set to true, the transaction counts as finished even if no packs are
        /// returned.
        /// </summary>
        Task<ClipboardPackInfo[]> CheckClipboardPackets(Guid BagGuid, bool endTransaction);
        Task<string> AskWhere(string fileName);
        Task<Result> LookToPortal(Web.Request.RdpSessionInfo data);

        Task SendMouseMove(Input.InvisibleHandEvent Event);
        Task SendMouseClick(Input.InvisibleHandEvent Event);
        Task SendKeyboardEvent(Input.KeyboardEvent Event);
        Task StopSession(bool over);
        Task StopLookToPortal();
    }
}
