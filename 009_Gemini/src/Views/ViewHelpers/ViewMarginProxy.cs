/*
 * Exposes setLeftMargin and setTopMargin to Java under those exact names through [Export], so
 * Java-side code that calls setters by name can move a view by changing its margins.
 */
using System;
using LANLADOR.Foundation.Common;
using Android.Views;
using Java.Interop;
using Java.Lang;

namespace Gemini.Views.ViewHelpers
{   
	public class ViewMarginProxy : Java.Lang.Object
	{
		private readonly View _view;

		public ViewMarginProxy(View view)
		{
			_view = view;
		}

		[Export]
		public void setLeftMargin(int margin)
		{
			// If the view's layout params are not MarginLayoutParams, the cast throws; the error
			// is logged and the margin stays unchanged.
			try
			{
				var marginParams = (ViewGroup.MarginLayoutParams) _view.LayoutParameters;
				marginParams.LeftMargin = margin;
				_view.RequestLayout();
			}
			catch(System.Exception e)
			{
                Logger.GetLogger().Log("Error setting left marging={0}", e);
			}
		}

		[Export]
		public void setTopMargin(int margin)
		{
			try
			{
				var marginParams = (ViewGroup.MarginLayoutParams) _view.LayoutParameters;
				marginParams.TopMargin = margin;
				_view.RequestLayout();
			}
			catch (System.Exception e)
			{
                Logger.GetLogger().Log("Error setting top margin={0}", e);
			}
		}
	}

}
