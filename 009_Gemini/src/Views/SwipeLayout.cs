using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Gemini.Views
{
	/// <summary>
	/// A row that swipes open to show the actions behind it: the first child is the back (bottom)
	/// view, the last the surface. Nothing is dragged here; the row is open or closed.
	/// </summary>
	public class SwipeLayout : FrameLayout
	{
		private Status _status = Status.Close;

		public enum ShowMode
		{
			LayDown,
			PullOut
		}

		public enum Status
		{
			Middle,
			Open,
			Close
		}

		public SwipeLayout(Context context) : base(context)
		{
		}

		public SwipeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public SwipeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public ShowMode CurrentShowMode { get; set; } = ShowMode.PullOut;

		public Status GetOpenStatus()
		{
			return _status;
		}

		public void Open(bool smooth, bool notify)
		{
			_status = Status.Open;
		}

		public void Close(bool smooth, bool notify)
		{
			_status = Status.Close;
		}
	}
}
