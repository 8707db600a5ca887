using System;

namespace Gemini.Views.ViewPagerIndicator
{
	/// <summary>
	/// Event arguments for a page scroll: page position, fractional offset and pixel offset.
	/// </summary>
	public class PageScrolledEventArgs : System.EventArgs
	{
		public Int32 Position { get; set; }
		public Single PositionOffset { get; set; }
		public int PositionOffsetPixels { get; set; }
	}
}
