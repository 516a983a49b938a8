// Stand-in for GDI+ (System.Drawing.Common throws PlatformNotSupportedException on Linux):
// a bitmap that only knows its size and resolution, and saves as a real 24-bit BMP.
using System.Drawing.Imaging;

namespace System.Drawing
{
    public class Image : IDisposable
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public float HorizontalResolution { get; protected set; } = 96;
        public float VerticalResolution { get; protected set; } = 96;

        public void Save(Stream stream, ImageFormat format)
        {
            int rowSize = (Width * 3 + 3) / 4 * 4;
            int imageSize = rowSize * Height;
            using var writer = new BinaryWriter(stream, global::System.Text.Encoding.ASCII, true);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + imageSize);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(imageSize);
            writer.Write((int)(HorizontalResolution / 0.0254));
            writer.Write((int)(VerticalResolution / 0.0254));
            writer.Write(0);
            writer.Write(0);
            writer.Write(new byte[imageSize]);
        }

        public void Dispose()
        {
        }
    }

    public class Bitmap : Image
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Bitmap(Image original, int width, int height) : this(width, height)
        {
        }

        public void SetResolution(float xDpi, float yDpi)
        {
            HorizontalResolution = xDpi;
            VerticalResolution = yDpi;
        }
    }

    public class Graphics : IDisposable
    {
        public static Graphics FromImage(Image image)
        {
            return new Graphics();
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Drawing.Imaging
{
    public sealed class ImageFormat
    {
        public static ImageFormat Bmp { get; } = new ImageFormat();
    }
}
