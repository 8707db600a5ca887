using System;

namespace Gemini.Views.ViewPagerIndicator
{
	/// <summary>
	/// Event arguments holding the position of a selected page.
	/// </summary>
	public class PageSelectedEventArgs : System.EventArgs
	{
		public Int32 Position { get; set; }
	}
}
