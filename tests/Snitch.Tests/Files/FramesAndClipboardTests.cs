using Snitch.Core.Abstractions.Interface;
using Snitch.Core.NClipboard;
using Snitch.Core.Video;
using Xunit;

namespace Snitch.Tests.Files;

public class FramesAndClipboardTests
{
    private class Control : IChunkConrtol
    {
        public int Reports;

        public Task SendChunkReport(FramePacketsFolder framePacketsFolder)
        {
            Interlocked.Increment(ref Reports);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public void Chunk_ThenCollectFrameBag_GivesTheFrameBack()
    {
        var frame = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();

        var chunks = Projectionist.Chunk(frame, 1000);
        var packets = chunks.Select((c, i) => new FramePacket { Order = (ushort)i, Sequence = 7, KeyFrame = i == 2, ImageBytes = c }).ToArray();
        var bag = Projectionist.CollectFrameBag(packets);

        Assert.Equal(new[] { 1000, 1000, 500 }, chunks.Select(c => c.Length));
        Assert.Equal(frame, bag.EncodedImageBytes);
        Assert.True(bag.KeyFrame);
        Assert.Equal(7u, bag.Sequence);
        packets[1] = null;
        Assert.Throws<Exception>(() => Projectionist.CollectFrameBag(packets));
    }

    [Fact]
    public void FramePacketsFolder_ReportsOnTimeout_NotAfterStopTimer()
    {
        var running = new Control();
        var stopped = new Control();

        var folder = new FramePacketsFolder(1, 3, running);
        new FramePacketsFolder(2, 3, stopped).StopTimer();

        Assert.True(SpinWait.SpinUntil(() => running.Reports == 1, 5000));
        folder.ResetTimer();
        Assert.True(SpinWait.SpinUntil(() => running.Reports == 2, 5000));
        Thread.Sleep(100);
        Assert.Equal(0, stopped.Reports);
    }

    [Fact]
    public void ClipboardGetNotSent_ListsPacksNotYetSent()
    {
        var bag = new ClipboardBagInfo
        {
            ClipboardPackInfos = Enumerable.Range(0, 3).Select(i => new ClipboardPackInfo { Order = i, Sent = i == 1 }).ToArray()
        };

        var notSent = ClipboardBagInfo.GetNotSent(bag);

        Assert.Equal(new[] { 0, 2 }, notSent.Select(p => p.Order));
        Assert.Same(bag.ClipboardPackInfos[2], notSent[1]);
    }
}
