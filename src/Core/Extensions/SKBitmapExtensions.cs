using SkiaSharp;
namespace Snitch.Core.Extensions;

public static class SKBitmapExtensions
{
    public static SKRect ToRectangle(SKBitmap bitmap)
    {
        // Origin-based rectangle over the whole bitmap, e.g. 1920x1080 gives (0, 0, 1920, 1080).
        return new SKRect(0, 0, bitmap.Width, bitmap.Height);
    }
}
