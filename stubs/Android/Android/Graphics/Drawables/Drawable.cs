// Stands in for Mono.Android's Android.Graphics.Drawables: drawables keep what they are set to (colour,
// gradient, stroke, corners, the resource they came from); nothing is drawn.
using System;
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>The drawable resource this was loaded from, 0 when made in code.</summary>
        public int ResourceId { get; internal set; }

        public virtual int IntrinsicWidth
        {
            get { return -1; }
        }

        public virtual int IntrinsicHeight
        {
            get { return -1; }
        }

        public virtual int Alpha { get; set; } = 255;

        public virtual void SetAlpha(int alpha)
        {
            Alpha = alpha;
        }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            // The mode is ignored in this stub and only the colour is kept. Android builds a
            // PorterDuff colour filter that uses both.
            ColorFilter = color;
        }

        public virtual void ClearColorFilter()
        {
            ColorFilter = null;
        }

        public Color? ColorFilter { get; private set; }

        public virtual Drawable Mutate()
        {
            return this;
        }

        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public Rect Bounds { get; set; } = new Rect();

        /// <summary>A drawable resource: a colour resource gives a ColorDrawable, an image file a BitmapDrawable, a shape XML a GradientDrawable.</summary>
        public static Drawable Load(Resources resources, int id)
        {
            Resources.Entry entry = Resources.Find(id);
            if (entry != null && entry.Kind == "Color")
                return new ColorDrawable(resources.GetColor(id)) { ResourceId = id };
            string file = Resources.FilePath(id);
            Drawable drawable;
            if (file != null && file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                drawable = new GradientDrawable();
            else
                drawable = new BitmapDrawable(resources, file == null ? null : BitmapFactory.DecodeFile(file));
            drawable.ResourceId = id;
            return drawable;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            // The resources argument is ignored in this stub. Android uses it for the display
            // density when sizing the bitmap.
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public override int IntrinsicWidth
        {
            get { return Bitmap == null ? -1 : Bitmap.Width; }
        }

        public override int IntrinsicHeight
        {
            get { return Bitmap == null ? -1 : Bitmap.Height; }
        }
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Oval = 1,
        Line = 2,
        Ring = 3,
    }

    public enum GradientType
    {
        LinearGradient = 0,
        RadialGradient = 1,
        SweepGradient = 2,
    }

    /// <summary>A shape with a solid colour or a gradient, a stroke and rounded corners.</summary>
    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        public ShapeType Shape { get; private set; }
        public GradientType GradientType { get; private set; }
        public Color? Color { get; private set; }
        public int[] Colors { get; private set; }
        public Orientation GradientOrientation { get; private set; } = Orientation.TopBottom;
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }

        public void SetShape(ShapeType shape)
        {
            Shape = shape;
        }

        public void SetGradientType(GradientType gradient)
        {
            GradientType = gradient;
        }

        public void SetColor(Color argb)
        {
            Color = argb;
            Colors = null;
        }

        public void SetColor(int argb)
        {
            SetColor(new Color(argb));
        }

        public void SetColors(int[] colors)
        {
            Colors = colors;
            Color = null;
        }

        public void SetOrientation(Orientation orientation)
        {
            GradientOrientation = orientation;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
            CornerRadii = null;
        }

        public void SetCornerRadii(float[] radii)
        {
            CornerRadii = radii;
        }

        /// <summary>The direction of a gradient (a Java enum: one instance per value).</summary>
        public sealed class Orientation : Java.Lang.Object
        {
            private readonly string _name;

            private Orientation(string name)
            {
                _name = name;
            }

            public static readonly Orientation TopBottom = new Orientation("TOP_BOTTOM");
            public static readonly Orientation TrBl = new Orientation("TR_BL");
            public static readonly Orientation RightLeft = new Orientation("RIGHT_LEFT");
            public static readonly Orientation BrTl = new Orientation("BR_TL");
            public static readonly Orientation BottomTop = new Orientation("BOTTOM_TOP");
            public static readonly Orientation BlTr = new Orientation("BL_TR");
            public static readonly Orientation LeftRight = new Orientation("LEFT_RIGHT");
            public static readonly Orientation TlBr = new Orientation("TL_BR");

            public override string ToString()
            {
                return _name;
            }
        }
    }
}
