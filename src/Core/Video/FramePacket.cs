using Snitch.Core.Abstractions.Interface;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Timers;


namespace Snitch.Core.Video
{
    /// <summary>
    /// One network chunk of an encoded frame; Order is its index within the frame identified by
    /// Sequence.
    /// </summary>
    public class FramePacket : IDisposable
    {

        public ushort MTU { get; set; }
        public ushort Order { get; set; }
        public ushort Lenght { get; set; }
        public uint Sequence { get; set; }
        public byte[] ImageBytes { get; set; }
        public bool KeyFrame { get; set; }
        public void Dispose()
        {
            if (ImageBytes != null)
            {
                Array.Clear(ImageBytes, 0, ImageBytes.Length);
                ImageBytes = null;
            }
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Collects the chunks of one frame sequence and raises a chunk report through Control whenever
    /// its timer runs out.
    /// </summary>
    public class FramePacketsFolder
    {
        private System.Timers.Timer Timer;
        public uint Sequence { get; set; }
        public int Length { get; set; }
        public ConcurrentDictionary<ushort, FramePacket> DictionaryFramePackets { get; set; }
        public IChunkConrtol Control { get; set; }
        public object Lock { get; set; }

        public FramePacketsFolder(uint sequence, int lenght, IChunkConrtol control)
        {
            Control = control;
            Sequence = sequence;
            Length = lenght;
            DictionaryFramePackets = new ConcurrentDictionary<ushort, FramePacket>();
            Lock = new object();
            Timer = new System.Timers.Timer();
            // With a 1 ms interval and no auto reset, the report fires about 1 ms after the last
            // reset unless ResetTimer is called again in time.
            Timer.Interval = 1;
            Timer.AutoReset = false;
            Timer.Enabled = true;
            Timer.Elapsed += TimeOut;
        }

        /// <summary>
        /// Runs the report on the thread pool without awaiting it, so exceptions from
        /// SendChunkReport do not reach the timer thread.
        /// </summary>
        private async void TimeOut(object sender, EventArgs e)
        {
            _ = Task.Run(async () =>
            {
                await Control.SendChunkReport(this);
            });
        }
        /// <summary>
        /// Restarting the timer pushes the timeout back; call it on each packet that arrives.
        /// </summary>
        public void ResetTimer()
        {
            lock (Lock)
            {
                Timer.Stop();
                Timer.Start();
            }
        }
        /// <summary>
        /// Close releases the timer; after this ResetTimer must not be used.
        /// </summary>
        public void StopTimer()
        {
            lock (Lock)
            {
                Timer.Stop();
                Timer.Close();
            }
        }
    }
}
