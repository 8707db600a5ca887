/*
 * Android conversion helpers used by the renderers. They convert dp and sp to pixels, pick a
 * gradient orientation from an angle, build an eight-value radius array from Corners flags and map
 * an Aspect to an ImageView scale type. They also load a bitmap from a file image source through a
 * shared ImageHandler; ToRadii relies on ToDp for its pixel size.
 */
using System;
using System.IO;

using Xamarin.Forms;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

using LANLADOR.Components.UI.AppShell.Views;

namespace LANLADOR.AppShell.Views.Android
{
    public static class Extensions
    {
        /// <summary>
        /// One handler shared by every ToBitmap call.
        /// </summary>
        private static readonly ImageHandler _imageHandler = new ImageHandler();
        /// <summary>
        /// Scale type objects cached by ToScaleType after first use; null until then.
        /// </summary>
        private static ImageView.ScaleType s_fill,
            s_aspectFill,
            s_aspectFit;

        public static bool IsEqualTo(this global::Android.Graphics.Rect a, global::Android.Graphics.Rect b)
        {
            return a.Left == b.Left &&
                   a.Right == b.Right &&
                   a.Top == b.Top &&
                   a.Bottom == b.Bottom;
        }

        /// <summary>
        /// Returns pixels for a value given in dp, scaled by display density: 10 at density 2.0
        /// gives 20.
        /// </summary>
        public static float ToDp(this float value, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }

        public static float ToDp(this double value, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)value, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Returns pixels for a value given in sp, which also follows the user's font scale.
        /// </summary>
        public static float ToSp(this float value, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Sp, value, context.Resources.DisplayMetrics);
        }

        public static float ToSp(this double value, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Sp, (float)value, context.Resources.DisplayMetrics);
        }

        public static Bitmap ToBitmap(this ImageSource image, Java.Lang.Object caller, Context context)
        {
            return _imageHandler.LoadImage(image, caller, context);
        }

        public static GradientDrawable.Orientation ToOrientation(this float angle)
        {
            // 360 is added only once, so -90 becomes 270, but -400 becomes -40; the C# remainder
            // keeps that sign, rounding gives -1 and the default applies.
            if (angle < 0) angle = 360f + angle;

            // Rounds to the nearest 45-degree step counted counterclockwise from left-to-right:
            // 100 gives 2.22, rounded to 2, BottomTop. Math.Round sends ties to the even step, so
            // 22.5 gives 0. 350 rounds to 8, which wraps back to LeftRight.
            var intOrientation = (int)Math.Round((angle % 360) / 45);

            switch (intOrientation)
            {
                case 0:
                    return GradientDrawable.Orientation.LeftRight;
                case 1:
                    return GradientDrawable.Orientation.BlTr;
                case 2:
                    return GradientDrawable.Orientation.BottomTop;
                case 3:
                    return GradientDrawable.Orientation.BrTl;
                case 4:
                    return GradientDrawable.Orientation.RightLeft;
                case 5:
                    return GradientDrawable.Orientation.TrBl;
                case 6:
                    return GradientDrawable.Orientation.TopBottom;
                case 7:
                    return GradientDrawable.Orientation.TlBr;
                case 8:
                    return GradientDrawable.Orientation.LeftRight;
                default:
                    return GradientDrawable.Orientation.LeftRight;
            }
        }

        /// <summary>
        /// Android expects x and y radius pairs for top-left, top-right, bottom-right and
        /// bottom-left, in that order. Corners not in the flags keep 0 and stay square.
        /// </summary>
        public static float[] ToRadii(this Corners corners, float borderRadius, Context context)
        {
            var radius = borderRadius.ToDp(context);
            var radii = new float[8];

            if ((corners & Corners.TopLeft) != Corners.None)
            {
                radii[0] = radii[1] = radius;
            }

            if ((corners & Corners.TopRight) != Corners.None)
            {
                radii[2] = radii[3] = radius;
            }

            if ((corners & Corners.BottomRight) != Corners.None)
            {
                radii[4] = radii[5] = radius;
            }

            if ((corners & Corners.BottomLeft) != Corners.None)
            {
                radii[6] = radii[7] = radius;
            }

            return radii;
        }

        /// <summary>
        /// Fill stretches, AspectFill crops to fill, and AspectFit, like any other value, fits the
        /// whole image.
        /// </summary>
        public static ImageView.ScaleType ToScaleType(this Aspect aspect)
		{
			switch (aspect)
			{
				case Aspect.Fill:
					return s_fill ?? (s_fill = ImageView.ScaleType.FitXy);
				case Aspect.AspectFill:
					return s_aspectFill ?? (s_aspectFill = ImageView.ScaleType.CenterCrop);
				case Aspect.AspectFit:
				default:
					return s_aspectFit ?? (s_aspectFit = ImageView.ScaleType.FitCenter);
			}
		}
    }

    public class ImageHandler
    {
        /// <summary>
        /// The cast throws for any source other than a file image source. The file name is looked
        /// up as a drawable resource name. Null comes back for a null source, an empty name or an
        /// unknown resource (id 0).
        /// </summary>
        public Bitmap LoadImage(ImageSource imagesource, Java.Lang.Object caller, Context context, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            if (imagesource == null)
                return null;

            var source = (FileImageSource)imagesource;

            if (string.IsNullOrEmpty(source.File))
                return null;

            var resId = Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableByName(source.File);

            if (resId == 0)
                return null;

            var bitmap = BitmapFactory.DecodeResource(context.Resources, resId);
            return bitmap;
        }
    }
}
