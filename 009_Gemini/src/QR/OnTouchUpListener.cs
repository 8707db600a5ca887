/*
 * Runs an action on touch down only. Every other touch action is consumed without running it, and
 * a down reports whether the action was still alive.
 */
using System;

using Android.Views;

namespace Gemini.QR
{
	public class OnTouchUpListener : Java.Lang.Object, View.IOnTouchListener
	{
		private ListenerHelper _listenerHelper;

		public OnTouchUpListener(Action action)
		{
			_listenerHelper = new ListenerHelper(action);
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			if (e.Action != MotionEventActions.Down ) {
				return true;
			}

			return _listenerHelper.OnListened();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				_listenerHelper = null;
			}
		}
	}
}
