using System;

namespace Gemini.Views.ViewPagerIndicator
{
	/// <summary>
	/// Event arguments holding the position of a tab that was selected again.
	/// </summary>
	public class TabReselectedEventArgs : System.EventArgs
	{
		public Int32 Position { get; set; }
	}
}
