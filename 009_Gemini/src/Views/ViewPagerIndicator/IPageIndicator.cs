/*
 * Page indicator contract for a ViewPager, with delegate types for scroll-state, scrolled,
 * selected and tab-reselected events. An indicator is itself a page-change listener bound to a
 * pager, optionally at a starting position. It exposes the current item, forwards page changes to
 * another listener set through SetOnPageChangeListener, and redraws when the pager's data changes.
 */
using Android.Support.V4.View;
using Java.Interop;
using System;

namespace Gemini.Views.ViewPagerIndicator
{
    public delegate void PageScrollStateChangedEventHandler (object sender, PageScrollStateChangedEventArgs args);
    public delegate void PageScrolledEventHandler (object sender, PageScrolledEventArgs args);
    public delegate void PageSelectedEventHandler (object sender, PageSelectedEventArgs args);
    public delegate void TabReselectedEventHandler (object sender, TabReselectedEventArgs args);

    public interface IPageIndicator: global::Android.Support.V4.View.ViewPager.IOnPageChangeListener, global::Android.Runtime.IJavaObject, IDisposable {
		void SetViewPager(global::Android.Support.V4.View.ViewPager view);

		void SetViewPager(global::Android.Support.V4.View.ViewPager view, int initialPosition);

		int CurrentItem { get; set; }

		void SetOnPageChangeListener(global::Android.Support.V4.View.ViewPager.IOnPageChangeListener listener);

		void NotifyDataSetChanged();

	}
}
