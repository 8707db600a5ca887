// Stands in for the support library's Android.Support.V4.Content.ContextCompat: drawables and colours of a context.
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }

        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColor(id);
        }
    }
}
