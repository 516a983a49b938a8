using System;


namespace Snitch.Core.Video
{
    /// <summary>
    /// Encoded frame reassembled from packets; Sequence and KeyFrame are copied from its last
    /// packet.
    /// </summary>
    public class FrameBag : IDisposable
    {
        public byte[] EncodedImageBytes { get; set; }
        public uint Sequence { get; set; }
        public bool KeyFrame { get; set; }
        public void Dispose()
        {

            if (EncodedImageBytes != null)
            {
                // Zeroes the buffer first; other references to the same array see it cleared.
                Array.Clear(EncodedImageBytes, 0, EncodedImageBytes.Length);
                EncodedImageBytes = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
