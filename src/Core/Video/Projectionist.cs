using System;
using System.Collections.Generic;
using System.Linq;


namespace Snitch.Core.Video
{
    /// <summary>
    /// Splits buffers into fixed-size chunks and joins received packets back into one frame.
    /// </summary>
    public static class Projectionist
    {
        /// <summary>
        /// Chunks of MaxSize bytes followed by one remainder chunk. Example: 2500 bytes at 1000
        /// gives 1000, 1000, 500. An exact multiple still yields a trailing empty chunk, so 2000
        /// gives 1000, 1000, 0. MaxSize must be positive.
        /// </summary>
        public static byte[][] Chunk(byte[] mass, int MaxSize)
        {
            int fullLenght = mass.Length / MaxSize;
            byte[][] chunks = new byte[fullLenght + 1][];
            int shift = 0;
            for (int i = 0; i <= fullLenght; i++)
            {

                if (i == fullLenght)
                {
                    chunks[i] = new byte[mass.Length - shift];
                    Array.Copy(mass, shift, chunks[i], 0, chunks[i].Length);
                }
                else
                {

                    chunks[i] = new byte[MaxSize];
                    Array.Copy(mass, shift, chunks[i], 0, MaxSize);
                }
                shift += chunks[i].Length;
            }
            return chunks;
        }

        /// <summary>
        /// Packets are joined in array order, so the caller must put them in Order sequence. A null
        /// slot throws. An empty array throws when the last element is read.
        /// </summary>
        public static FrameBag CollectFrameBag(FramePacket[] FramePackets)
        {
            List<byte> ListEncodedImageBytes = new List<byte>();
            foreach (var packet in FramePackets)
            {
                if (packet != null)
                {
                    ListEncodedImageBytes.AddRange(packet.ImageBytes);
                }
                else
                {
                    throw new Exception("loss packet");
                }
            }


            return new FrameBag()
            {
                EncodedImageBytes = ListEncodedImageBytes.ToArray(),
                KeyFrame = FramePackets[FramePackets.Length - 1].KeyFrame,
                Sequence = FramePackets[FramePackets.Length - 1].Sequence
            };
        }
    }
}
