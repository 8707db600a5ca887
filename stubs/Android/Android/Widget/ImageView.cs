// Stands in for Mono.Android's Android.Widget ImageView, ImageButton and ProgressBar: the image (its resource,
// bitmap or drawable), scale type and progress are kept; nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// These views only store what they are given and read it back: the image, its scale type, the
    /// colour filter and the progress values. Nothing is drawn.
    /// </summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            int src = attrs == null ? 0 : attrs.GetAttributeResourceValue(XmlAttributeSet.AndroidNamespace, "src", 0);
            if (src != 0)
                ImageResourceId = src;
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The drawable resource shown, 0 when the image came from a bitmap or drawable.</summary>
        public int ImageResourceId { get; private set; }

        /// <summary>The image's opacity, 0 to 255.</summary>
        public int ImageAlpha { get; set; } = 255;

        public Bitmap ImageBitmap { get; private set; }

        private Drawable _drawable;

        public virtual Drawable Drawable
        {
            get
            {
                if (_drawable == null && ImageResourceId != 0)
                    _drawable = Resources.GetDrawable(ImageResourceId);
                return _drawable;
            }
        }

        public ScaleType GetScaleType()
        {
            return _scaleType;
        }

        private ScaleType _scaleType = ScaleType.FitCenter;

        public virtual void SetScaleType(ScaleType scaleType)
        {
            _scaleType = scaleType;
        }

        public bool AdjustViewBounds { get; set; }

        public virtual void SetImageResource(int resId)
        {
            ImageResourceId = resId;
            ImageBitmap = null;
            _drawable = null;
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageResourceId = 0;
            ImageBitmap = bm;
            _drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResourceId = drawable == null ? 0 : drawable.ResourceId;
            ImageBitmap = null;
            _drawable = drawable;
        }

        public void SetColorFilter(Color color)
        {
            ColorFilter = color;
        }

        /// <summary>
        /// The mode is ignored in this stub, where Android applies the colour with it; only the
        /// colour is kept.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
        }

        public void ClearColorFilter()
        {
            ColorFilter = null;
        }

        public Color? ColorFilter { get; private set; }

        /// <summary>How the image fits the view (a Java enum: one instance per value).</summary>
        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string _name;

            private ScaleType(string name)
            {
                _name = name;
            }

            public static readonly ScaleType Matrix = new ScaleType("MATRIX");
            public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
            public static readonly ScaleType FitStart = new ScaleType("FIT_START");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
            public static readonly ScaleType Center = new ScaleType("CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");

            public override string ToString()
            {
                return _name;
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Focusable = true;
        }

        public ImageButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
                return;
            Max = attrs.GetAttributeIntValue(XmlAttributeSet.AndroidNamespace, "max", 100);
            _progress = attrs.GetAttributeIntValue(XmlAttributeSet.AndroidNamespace, "progress", 0);
            Indeterminate = attrs.GetAttributeBooleanValue(XmlAttributeSet.AndroidNamespace, "indeterminate", false);
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public ProgressBar(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual int Max { get; set; } = 100;

        public virtual bool Indeterminate { get; set; }

        public virtual int Progress
        {
            get { return _progress; }
            // Progress is clamped to 0..Max as in Android. Unlike Android, it is set even while
            // Indeterminate, and changing Max later does not re-clamp it.
            set { _progress = Math.Max(0, Math.Min(Max, value)); }
        }

        public virtual int SecondaryProgress { get; set; }

        public void IncrementProgressBy(int diff)
        {
            Progress += diff;
        }

        public void SetProgress(int progress, bool animate)
        {
            Progress = progress;
        }
    }
}
