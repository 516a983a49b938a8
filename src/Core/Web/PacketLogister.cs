using Snitch.Core.Abstractions.Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime;
using System.Threading.Tasks;

namespace Snitch.Core.Web
{
    /// <summary>
    /// Batches WebRequests into one MultiPacket WebTruck, sent when the size budget would be
    /// exceeded or when the 1 ms timer fires.
    /// </summary>
    public class PacketLogister
    {
        private Queue<WebRequest> Queue = new Queue<WebRequest>();
        private System.Timers.Timer Timer;
        readonly object TimerLock = new object();
        readonly object QueueLock = new object();
        readonly object SendLock = new object();
        private bool TimerRunning { get; set; } = false;
        private int CurrentSize { get; set; } = 0;
        private int MaxSize { get; set; } = 0;
        private int MinPacketSize { get; set; } = 0;
        private int MinRequestSize { get; set; } = 0;
        private IPacketSender Sender { get; set; }
        private IPEndPoint EndPointTo { get; set; }

        public PacketLogister(IPacketSender sender, IPEndPoint endPointTo, int maxSize, int minPacketSize, int minRequestSize )
        {
            MaxSize = maxSize;
            MinPacketSize = minPacketSize;
            MinRequestSize = minRequestSize;
            // Size starts at the empty-packet overhead; each request adds its data length plus
            // MinRequestSize. With MinPacketSize 20 and MinRequestSize 10, one 100-byte request
            // gives 130.
            CurrentSize = MinPacketSize;
            Sender = sender;
            EndPointTo = endPointTo;
            Timer = new System.Timers.Timer();
            // A one-shot 1 ms timer, so a lone request waits about one tick before being flushed.
            Timer.Interval = 1;
            Timer.AutoReset = false;       
            Timer.Elapsed += new System.Timers.ElapsedEventHandler(TimeToSend);

        }

        private void TimeToSend(Object sender, EventArgs e)
        {
            lock (QueueLock)
            {
                // Checked under QueueLock so an elapse that arrives after SendPacket already
                // flushed sends nothing.
                if (TimerRunning)
                {
                    TimerRunning = false;
                    SendPacket();
                }
            }
        }



        private void SendPacket()
        {          
            // Callers hold QueueLock. Stopping the pending timer keeps it from flushing the next
            // batch early.
            if (TimerRunning)
            {
                TimerRunning = false;
                Timer.Stop();
            }
            if (Queue.Count > 0)
            {          
                WebTruck packet = new WebTruck() { webPacketBytes = PreparePacket(), EndPointTo = EndPointTo };
                packet.ClearAfterFail = false;
                packet.Mark= RequestMarkEnum.MultiPacket;
                packet.Trafic = false;
                // Sending runs on the thread pool so the caller does not wait on network I/O while
                // holding QueueLock.
                Task.Run(async () =>
                {
                    await Sender.PrepareSend(packet);
                });
            }
        }

        public byte[] PreparePacket()
        {
            WebPacket webPacket = new WebPacket();
            // ToArray snapshots the queue before ClearQueue empties it; call only with QueueLock
            // held.
            webPacket.Requests = Queue.ToArray();
            var bytes = BinaryPack.BinaryConverter.Serialize(webPacket);          
            ClearQueue();
            return bytes;
        }

        public void AddRequest(WebRequest request)
        {
            lock (QueueLock)
            {
                int requestLenght = 0;
                if (request.Data != null)
                    requestLenght = request.Data.Length;

                // A request that would overflow flushes the current batch first and starts the
                // next one; a request larger than MaxSize is still queued alone.
                if (CurrentSize + requestLenght + MinRequestSize > MaxSize)
                {
                    SendPacket();
                    Enqueue(request, requestLenght);
                }
                else
                {
                    Enqueue(request, requestLenght);
                    // Flush at once when not even a one-byte request could still fit: with MaxSize
                    // 1500 and MinRequestSize 10, a CurrentSize of 1489 triggers it.
                    if (CurrentSize + MinRequestSize + 1 >= MaxSize)
                    {
                        SendPacket();
                        return;
                    }
                }
            }

            // Reached only when the request stays queued; starts the flush timer if none is
            // pending.
            if (!TimerRunning)
            {
                TimerRunning = true;
                Timer.Start();
            }
        }

        public void Enqueue(WebRequest request, int requestLenght)
        {          
            Queue.Enqueue(request);
            CurrentSize += requestLenght + MinRequestSize;
        }

        public void ClearQueue()
        {
            Queue.Clear();
            // Reset to the packet overhead, not zero.
            CurrentSize = MinPacketSize;
        }

        public void Dispose()
        {        
            Queue.Clear();
            Timer.Stop();
            Timer.Close();
            Timer = null;
        }
    }
}
