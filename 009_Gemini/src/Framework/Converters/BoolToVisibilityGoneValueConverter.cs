/*
 * Maps a bool to Visible or Gone, so a hidden view takes up no layout space. ConvertBack treats
 * only Visible as true, so Invisible also maps to false.
 */
using System;
using Android.Views;

namespace Gemini.Framework.Converters
{
	public static class BoolToVisibilityGoneValueConverter
	{
		public static ViewStates Convert (bool visible)
		{
			return visible ? ViewStates.Visible : ViewStates.Gone;
		}

		public static bool ConvertBack (ViewStates viewStates)
		{
			return ViewStates.Visible == viewStates;
		}
	}
}
