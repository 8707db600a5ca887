/*
 * Maps true to Visible and false to Gone, and converts back so that only Visible gives true.
 */
using System;
using Android.Views;

namespace Gemini.Converters
{
    public static class BoolToVisibleConverter
    {
        public static bool ConvertBack(ViewStates viewState)
        {
            return viewState == ViewStates.Visible ? true : false;
        }

        public static ViewStates Convert(bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
