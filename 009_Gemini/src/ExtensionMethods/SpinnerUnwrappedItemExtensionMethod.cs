/*
 * Reads a spinner's selected item and unwraps it from its SpinnerContentWrapper, returning the
 * inner value typed as T.
 */
using Android.Widget;
using Gemini.Views.ViewHelpers;

namespace Gemini.ExtensionMethods
{
    public static class SpinnerUnwrappedItemExtensionMethod
    {
        public static T SelectedItemUnwrapped<T>(this Spinner spinner)
        {
            var selectedItem = spinner.SelectedItem;
            var unwrappedSelectedItem = SpinnerContentWrapper<T>.Unwrap(selectedItem);
            return unwrappedSelectedItem;
        }
    }
}
