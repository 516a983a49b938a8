using System.Threading.Tasks;


namespace Snitch.Core.Video
{
    public class FrameStatusAwaiter
    {
        public TaskCompletionSource<bool> FinishStatus { get; set; }
        public TaskCompletionSource<bool> ReportStatus { get; set; }
        public ushort[] ChunkIds { get; set; }
    }
}
