// Stands in for Mono.Android's handling of the <fragment> layout tag: a frame that the named fragment's view fills.
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    internal static class FragmentInflation
    {
        /// <summary>A frame with the tag's id; the fragment class it names is created and attached by its activity's fragment manager.</summary>
        internal static View Inflate(Context context, ViewGroup parent, IAttributeSet attrs)
        {
            return new FrameLayout(context, attrs);
        }
    }
}
