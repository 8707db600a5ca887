// Stands in for Mono.Android's Android.Util TypedValue, ComplexUnitType and DisplayMetrics: dimension units and
// the host's screen (a 1080x1920 screen at density 2, settable), and dimension strings ("12dp") to pixels.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These start as a fixed 1080x1920 screen at density 2, while Android fills DisplayMetrics
        /// from the device's display.
        /// </summary>
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int DensityDpi { get; set; } = 320;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Xdpi { get; set; } = 320f;
        public float Ydpi { get; set; } = 320f;
    }

    public class TypedValue : Java.Lang.Object
    {
        public const int ComplexUnitPx = 0;
        public const int ComplexUnitDip = 1;
        public const int ComplexUnitSp = 2;

        public int Data { get; set; }
        public int ResourceId { get; set; }
        public string String { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px:
                    return value;
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In:
                    return value * metrics.Xdpi;
                case ComplexUnitType.Mm:
                    return value * metrics.Xdpi / 25.4f;
                default:
                    return 0;
            }
        }

        /// <summary>A dimension as written in XML ("16dp", "14sp", "2px", "1.5dip") in pixels; false when it is no dimension.</summary>
        internal static bool TryParseDimension(string text, DisplayMetrics metrics, out float pixels)
        {
            pixels = 0;
            Match m = Regex.Match(text ?? "", @"^\s*(-?[0-9.]+)\s*(dp|dip|sp|px|pt|in|mm)?\s*$");
            float value;
            if (!m.Success || !float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            switch (m.Groups[2].Value)
            {
                case "dp":
                case "dip":
                    pixels = ApplyDimension(ComplexUnitType.Dip, value, metrics);
                    break;
                case "sp":
                    pixels = ApplyDimension(ComplexUnitType.Sp, value, metrics);
                    break;
                case "pt":
                    pixels = ApplyDimension(ComplexUnitType.Pt, value, metrics);
                    break;
                case "in":
                    pixels = ApplyDimension(ComplexUnitType.In, value, metrics);
                    break;
                case "mm":
                    pixels = ApplyDimension(ComplexUnitType.Mm, value, metrics);
                    break;
                default:
                    pixels = value;
                    break;
            }
            return true;
        }
    }
}
