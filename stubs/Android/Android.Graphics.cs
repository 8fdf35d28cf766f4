// Stand-in for the Android host: the Android.Graphics types the Android parts call; bitmaps are
// real ARGB pixel buffers and compress to PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, 255)
        {
        }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Gray => new Color(0x88, 0x88, 0x88, 0xff);

        public static Color White => new Color(0xff, 0xff, 0xff, 0xff);

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    public enum Format
    {
        Unknown = 0,
        Opaque = -1,
        Transparent = -2
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }

        public int Y { get; set; }
    }

    /// <summary>
    /// Shapes are not rasterised here, so the rectangle keeps no coordinates.
    /// </summary>
    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// A new Paint's colour here is the default struct, with all four channels zero
        /// (transparent black). Android's Paint starts out opaque black.
        /// </summary>
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }
    }

    public class Bitmap : Java.Lang.Object
    {
        private readonly int[] _pixels;

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The config is ignored and sizes are not checked. A width or height of zero gives an
        /// empty bitmap here, whereas Android's createBitmap throws for any size below one.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        /// <summary>
        /// Paints the colour over every pixel, source over destination.
        /// </summary>
        internal void DrawOver(Color color)
        {
            for (int i = 0; i < _pixels.Length; i++)
            {
                var d = _pixels[i];
                int a = color.A, da = (d >> 24) & 0xFF;
                int outA = a + da * (255 - a) / 255;
                int Mix(int s, int dc) => outA == 0 ? 0 : (s * a + dc * da * (255 - a) / 255) / outA;
                _pixels[i] = (outA << 24) | (Mix(color.R, (d >> 16) & 0xFF) << 16) | (Mix(color.G, (d >> 8) & 0xFF) << 8) | Mix(color.B, d & 0xFF);
            }
        }

        /// <summary>
        /// Writes the pixels as an 8-bit RGBA PNG; quality does not apply to PNG.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format argument is ignored, so a Jpeg request still gets PNG bytes here. Android
            // would encode a JPEG at the given quality.
            var header = new byte[13];
            WriteBigEndian(header, 0, Width);
            WriteBigEndian(header, 4, Height);
            header[8] = 8;
            header[9] = 6;

            var raw = new MemoryStream();
            for (int y = 0; y < Height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < Width; x++)
                {
                    var argb = _pixels[y * Width + x];
                    raw.WriteByte((byte)(argb >> 16));
                    raw.WriteByte((byte)(argb >> 8));
                    raw.WriteByte((byte)argb);
                    raw.WriteByte((byte)(argb >> 24));
                }
            }

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(deflate);
            }
            var adler = new byte[4];
            WriteBigEndian(adler, 0, (int)Adler32(raw.ToArray()));
            zlib.Write(adler, 0, 4);

            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", zlib.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
            return true;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            stream.Write(length, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData, 0, typeAndData.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(typeAndData));
            stream.Write(crc, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap _bitmap;

        public Canvas(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public void DrawColor(Color color)
        {
            _bitmap.DrawOver(color);
        }

        /// <summary>
        /// Shapes are not rasterised here; a surface canvas has no bitmap to draw into anyway.
        /// </summary>
        public void DrawRGB(int r, int g, int b)
        {
            DrawColor(new Color(r, g, b));
        }

        /// <summary>
        /// Draws nothing, unlike Android's Canvas, which paints the shape into its bitmap with the
        /// paint's colour and stroke. The round rectangles and the line below likewise draw
        /// nothing.
        /// </summary>
        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
        }

        public void DrawRoundRect(float left, float top, float right, float bottom, float rx, float ry, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Images are not decoded here: a drawable is a blank placeholder and draws nothing.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        public virtual void Draw(Canvas canvas)
        {
        }
    }

    /// <summary>
    /// Draw is inherited and does nothing here, so the bitmap never reaches the canvas, whereas
    /// Android's BitmapDrawable draws its bitmap. The resources argument is ignored.
    /// </summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}
