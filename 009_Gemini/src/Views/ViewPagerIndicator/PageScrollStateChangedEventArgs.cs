/*
 * Event arguments holding one integer State for a page scroll state change.
 */
using System;

namespace Gemini.Views.ViewPagerIndicator
{
	public class PageScrollStateChangedEventArgs : System.EventArgs
	{
		public Int32 State { get; set; }
	}
}
