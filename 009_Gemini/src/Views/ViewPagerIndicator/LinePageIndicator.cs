using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Gemini.Views.ViewPagerIndicator
{
	/// <summary>
	/// A row of lines, one per page of the pager, the current page's line highlighted; it follows
	/// the pager's page changes and passes them on to its own listener.
	/// </summary>
	public class LinePageIndicator : View, IPageIndicator
	{
		private ViewPager _viewPager;
		private ViewPager.IOnPageChangeListener _listener;
		private int _currentPage;

		public LinePageIndicator(Context context) : base(context)
		{
		}

		public LinePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public LinePageIndicator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int CurrentItem
		{
			get { return _currentPage; }
			set
			{
				if (_viewPager == null)
				{
					throw new InvalidOperationException("ViewPager has not been bound.");
				}
				_viewPager.CurrentItem = value;
				_currentPage = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Number of lines drawn: the pages of the bound pager's adapter.
		/// </summary>
		public int PageCount
		{
			get { return _viewPager == null || _viewPager.Adapter == null ? 0 : _viewPager.Adapter.Count; }
		}

		public void SetViewPager(ViewPager view)
		{
			if (_viewPager == view)
			{
				return;
			}
			if (_viewPager != null)
			{
				_viewPager.RemoveOnPageChangeListener(this);
			}
			if (view.Adapter == null)
			{
				throw new InvalidOperationException("ViewPager does not have adapter instance.");
			}
			_viewPager = view;
			_viewPager.AddOnPageChangeListener(this);
			Invalidate();
		}

		public void SetViewPager(ViewPager view, int initialPosition)
		{
			SetViewPager(view);
			CurrentItem = initialPosition;
		}

		public void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener)
		{
			_listener = listener;
		}

		public void NotifyDataSetChanged()
		{
			Invalidate();
		}

		public void OnPageScrollStateChanged(int state)
		{
			_listener?.OnPageScrollStateChanged(state);
		}

		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
			_listener?.OnPageScrolled(position, positionOffset, positionOffsetPixels);
		}

		public void OnPageSelected(int position)
		{
			_currentPage = position;
			Invalidate();
			_listener?.OnPageSelected(position);
		}
	}
}
