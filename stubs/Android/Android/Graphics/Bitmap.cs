// Stands in for Mono.Android's Android.Graphics Bitmap and BitmapFactory: a bitmap knows its size, read from the
// image file's header (PNG, GIF, JPEG, BMP), and keeps a pixel buffer for callers that read or write pixels.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        private int[] _pixels;

        internal Bitmap(int width, int height, Config config)
        {
            Width = width;
            Height = height;
            GetConfig = config;
            // The buffer starts all zero and decoding never fills it, so a decoded or scaled
            // bitmap reads as zero pixels here rather than the image's colours.
            _pixels = new int[Math.Max(0, width) * Math.Max(0, height)];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Config GetConfig { get; private set; }
        public bool HasAlpha { get; set; }
        public bool IsMutable { get; private set; }
        public bool IsRecycled { get; private set; }

        /// <summary>The file the bitmap was decoded from, or null.</summary>
        public string SourcePath { get; internal set; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, config) { IsMutable = true };
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(dstWidth, dstHeight, src.GetConfig) { SourcePath = src.SourcePath };
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            var copy = new Bitmap(Width, Height, config) { IsMutable = isMutable, HasAlpha = HasAlpha, SourcePath = SourcePath };
            Array.Copy(_pixels, copy._pixels, _pixels.Length);
            return copy;
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                Array.Copy(_pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
        }

        /// <summary>
        /// Unlike Android, this neither rejects an immutable bitmap nor checks the rectangle's
        /// bounds, and a rectangle wider than the bitmap spills into the next row.
        /// </summary>
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                Array.Copy(pixels, offset + row * stride, _pixels, (y + row) * Width + x, width);
        }

        public int GetPixel(int x, int y)
        {
            // An x past the width but inside the buffer gives a pixel from the next row instead of
            // the exception Android throws.
            return _pixels[y * Width + x];
        }

        public void Recycle()
        {
            // Only the flag is set and the pixels stay readable, while Android throws on reading a
            // recycled bitmap.
            IsRecycled = true;
        }

        /// <summary>The pixel format (a Java enum: one instance per value).</summary>
        public sealed class Config : Java.Lang.Object
        {
            private readonly string _name;

            private Config(string name)
            {
                _name = name;
            }

            public static readonly Config Alpha8 = new Config("ALPHA_8");
            public static readonly Config Rgb565 = new Config("RGB_565");
            public static readonly Config Argb4444 = new Config("ARGB_4444");
            public static readonly Config Argb8888 = new Config("ARGB_8888");

            public override string ToString()
            {
                return _name;
            }
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>A bitmap of the file's size, or null when the file is missing or not an image.</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            Bitmap bitmap = DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, opts);
            if (bitmap != null)
                bitmap.SourcePath = pathName;
            return bitmap;
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            // No density scaling is applied, unlike Android's DecodeResource.
            string file = Resources.FilePath(id);
            return file == null ? null : DecodeFile(file);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return DecodeByteArray(buffer.ToArray(), 0, (int)buffer.Length);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            int width, height;
            if (!ReadSize(new ArraySegment<byte>(data, offset, length), out width, out height))
                return null;
            // The sample size divides as given, while Android rounds it down to a power of two.
            int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
            width /= sample;
            height /= sample;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            return new Bitmap(width, height, Bitmap.Config.Argb8888);
        }

        /// <summary>Reads the width and height from a PNG, GIF, BMP or JPEG header.</summary>
        private static bool ReadSize(ArraySegment<byte> d, out int width, out int height)
        {
            width = height = 0;
            int n = d.Count;
            Func<int, int> at = i => d.Array[d.Offset + i];
            if (n >= 24 && at(0) == 0x89 && at(1) == 'P' && at(2) == 'N' && at(3) == 'G')
            {
                width = (at(16) << 24) | (at(17) << 16) | (at(18) << 8) | at(19);
                height = (at(20) << 24) | (at(21) << 16) | (at(22) << 8) | at(23);
                return true;
            }
            if (n >= 10 && at(0) == 'G' && at(1) == 'I' && at(2) == 'F')
            {
                width = at(6) | (at(7) << 8);
                height = at(8) | (at(9) << 8);
                return true;
            }
            if (n >= 26 && at(0) == 'B' && at(1) == 'M')
            {
                width = at(18) | (at(19) << 8) | (at(20) << 16) | (at(21) << 24);
                height = Math.Abs(at(22) | (at(23) << 8) | (at(24) << 16) | (at(25) << 24));
                return true;
            }
            if (n >= 4 && at(0) == 0xff && at(1) == 0xd8)
            {
                int i = 2;
                while (i + 9 < n)
                {
                    if (at(i) != 0xff)
                        return false;
                    int marker = at(i + 1);
                    int size = (at(i + 2) << 8) | at(i + 3);
                    if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
                    {
                        height = (at(i + 5) << 8) | at(i + 6);
                        width = (at(i + 7) << 8) | at(i + 8);
                        return true;
                    }
                    i += 2 + size;
                }
            }
            return false;
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    /// <summary>A font family and style; views keep the one they are given.</summary>
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family, TypefaceStyle style)
        {
            Family = family;
            Style = style;
        }

        public string Family { get; private set; }
        public TypefaceStyle Style { get; private set; }

        public bool IsBold
        {
            get { return (Style & TypefaceStyle.Bold) != 0; }
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal);
        public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface(family == null ? "sans-serif" : family.Family, style);
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName, style);
        }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            // The asset is not read, so a missing font gives no error here, while Android throws.
            return new Typeface(path, TypefaceStyle.Normal);
        }
    }
}
