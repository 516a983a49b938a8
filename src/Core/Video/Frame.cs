using SkiaSharp;
using System.Diagnostics;
using System;


namespace Snitch.Core.Video
{
    /// <summary>
    /// One captured frame. Dispose drops the bitmap, the timer and the pixel bytes, and every step
    /// is null-guarded, so calling it twice is harmless.
    /// </summary>
    public class Frame : IDisposable
    {
        public object Lock { get; set; }
        public System.Drawing.Bitmap Bitmap { get; set; }
        public uint Sequence { get; init; } = 0;

        public bool KeyFrame { get; set; }

        public SKRectI KeyRect { get; set; }
        public SKRectI ChangeRect { get; set; }
        public byte[] ImageBytes { get; set; }
        public Stopwatch InitializeShowDelay { get; set; }

        public void Dispose()
        {

            if (InitializeShowDelay != null)
            {
                InitializeShowDelay.Stop();
                InitializeShowDelay = null;
            }
            if (Bitmap is not null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
            if (ImageBytes != null)
            {
                // Zeroes the bytes before dropping the reference, so a holder of the same array
                // sees zeros afterwards.
                Array.Clear(ImageBytes);
                ImageBytes = null;
            }
            // No finalizer is declared, so this call has no effect; it is kept for the usual
            // dispose pattern.
            GC.SuppressFinalize(this);
        }
    }
}
