/*
 * Maps a bool to Visible or Invisible, so a hidden view still keeps its layout space.
 */
using System;
using Android.Views;

namespace Gemini.Framework.Converters
{
	public static class BoolToVisibilityValueConverter
	{
		public static ViewStates Convert (bool value)
		{
			return value ? ViewStates.Visible : ViewStates.Invisible;
		}

	}
}
