// Stands in for Mono.Android's Android.Graphics.Color: an ARGB colour value, its named colours and parsing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public byte A
        {
            get { return (byte)(_argb >> 24); }
        }

        public byte R
        {
            get { return (byte)(_argb >> 16); }
        }

        public byte G
        {
            get { return (byte)(_argb >> 8); }
        }

        public byte B
        {
            get { return (byte)_argb; }
        }

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue);
        }

        public static int GetAlphaComponent(int color)
        {
            return (color >> 24) & 0xff;
        }

        public static int GetRedComponent(int color)
        {
            return (color >> 16) & 0xff;
        }

        public static int GetGreenComponent(int color)
        {
            return (color >> 8) & 0xff;
        }

        public static int GetBlueComponent(int color)
        {
            return color & 0xff;
        }

        /// <summary>"#RRGGBB", "#AARRGGBB", "#RGB", "#ARGB" or one of Android's colour names.</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            if (colorString[0] == '#')
            {
                string hex = colorString.Substring(1);
                // Android's own parseColor takes only six or eight hex digits and throws on three
                // or four. This stub widens each digit of "#RGB" or "#ARGB" into a pair, so "#f80"
                // becomes ff8800 and gets alpha ff.
                if (hex.Length == 3 || hex.Length == 4)
                {
                    string wide = "";
                    foreach (char c in hex)
                        wide += new string(c, 2);
                    hex = wide;
                }
                uint value;
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    return new Color((int)(hex.Length == 6 ? value | 0xff000000 : value));
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            }
            Color named;
            if (s_names.TryGetValue(colorString.ToLowerInvariant(), out named))
                return named;
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static Color Black { get { return new Color(unchecked((int)0xff000000)); } }
        public static Color White { get { return new Color(unchecked((int)0xffffffff)); } }
        public static Color Red { get { return new Color(unchecked((int)0xffff0000)); } }
        public static Color Green { get { return new Color(unchecked((int)0xff00ff00)); } }
        public static Color Blue { get { return new Color(unchecked((int)0xff0000ff)); } }
        public static Color Yellow { get { return new Color(unchecked((int)0xffffff00)); } }
        public static Color Cyan { get { return new Color(unchecked((int)0xff00ffff)); } }
        public static Color Magenta { get { return new Color(unchecked((int)0xffff00ff)); } }
        public static Color Gray { get { return new Color(unchecked((int)0xff888888)); } }
        public static Color DarkGray { get { return new Color(unchecked((int)0xff444444)); } }
        public static Color LightGray { get { return new Color(unchecked((int)0xffcccccc)); } }
        public static Color Orange { get { return new Color(unchecked((int)0xffffa500)); } }
        public static Color Transparent { get { return new Color(0); } }

        /// <summary>
        /// Android's parseColor also knows names such as "lightgrey", "darkgrey", "aqua", "navy"
        /// and "teal". Here those throw Unknown color.
        /// </summary>
        private static readonly Dictionary<string, Color> s_names = new Dictionary<string, Color>
        {
            { "black", Black }, { "white", White }, { "red", Red }, { "green", Green }, { "blue", Blue },
            { "yellow", Yellow }, { "cyan", Cyan }, { "magenta", Magenta }, { "gray", Gray }, { "grey", Gray },
            { "darkgray", DarkGray }, { "lightgray", LightGray }, { "transparent", Transparent },
        };

        public override string ToString()
        {
            return "#" + _argb.ToString("x8");
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
        UnderlineText = 8,
        StrikeThruText = 16,
        FakeBoldText = 32,
        LinearText = 64,
        SubpixelText = 128,
    }

    /// <summary>An integer rectangle (left, top, right, bottom).</summary>
    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }

        public bool Contains(int x, int y)
        {
            return x >= Left && x < Right && y >= Top && y < Bottom;
        }
    }
}
