// Stands in for Mono.Android's Android.Graphics Canvas and Paint: what the projects' own views draw with;
// nothing is drawn here.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; set; }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public bool AntiAlias { get; set; }

        public float MeasureText(string text)
        {
            return (text ?? "").Length * TextSize * 0.5f;
        }
    }
}
