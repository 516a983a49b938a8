/*
 * Declares a single operation: send a chunk report built from a folder of frame packets.
 */
using Snitch.Core.Video;

namespace Snitch.Core.Abstractions.Interface
{
    public interface IChunkConrtol
    {
        Task SendChunkReport(FramePacketsFolder framePacketsFolder);
    }
}
