/*
 * Draws the app's Button on Android with the same border and gradient background as the Border
 * renderer, reading those values through a cast to Border. It turns raw touches into Down, Up and
 * Clicked calls on the element's IButtonController. A press records the view bounds and sets
 * _wasDown. A release inside those bounds on an enabled element fires Clicked, while a release
 * outside or a cancel only sends Up. The Android Enabled flag mirrors IsEnabled and blocks touch
 * handling while false.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

using LANLADOR.Components.UI.AppShell.Views;

using Button = LANLADOR.Components.UI.AppShell.Views.Button;
using IButtonController = LANLADOR.Components.UI.AppShell.Views.IButtonController;

namespace LANLADOR.AppShell.Views.Android
{
	public class ButtonRenderer : VisualElementRenderer<Button>
	{
		#region Fields

		/// <summary>
		/// True from a press until it ends in Clicked or Cancel; OnUp reports a release without it
		/// as Up, not Clicked.
		/// </summary>
		private bool _wasDown;
		/// <summary>
		/// Position and size in parent coordinates, taken on Down and used to test where the
		/// release lands.
		/// </summary>
		private Rectangle _viewBounds;
        private Views.Android.Controls.Border _border;

		#endregion

        public ButtonRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (_border == null)
                {
                    _border = new Views.Android.Controls.Border();
                }

                // Enabled is set here and on every IsEnabled change, because DispatchTouchEvent
                // checks it.
                Enabled = Element.IsEnabled;
                _border.BackgroundColor = Element.BackgroundColor.ToAndroid();
                _border.BorderColor = (Element as Border).BorderColor.ToAndroid();
                _border.BorderWidth = (int)(Element as Border).BorderWidth;
                _border.BorderRadius = (float)(Element as Border).BorderRadius;
                _border.StartColor = (Element as Border).StartColor.ToAndroid();
                _border.EndColor = (Element as Border).EndColor.ToAndroid();
                _border.Corners = (Element as Border).Corners;
                _border.Angle = (float)(Element as Border).Angle;

			    Background = _border.GetDrawable(Context);
            }
		}
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			base.OnElementPropertyChanged(sender, e);

            if (_border == null || Element == null) return;

            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                Enabled = Element.IsEnabled;
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.BorderColorProperty.PropertyName)
            {
                _border.BorderColor = (Element as Border).BorderColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.BorderRadiusProperty.PropertyName)
            {
                // The radius is truncated here, so 4.5 becomes 4, while OnElementChanged keeps the
                // fraction.
                _border.BorderRadius = (int)(Element as Border).BorderRadius;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.BackgroundColorProperty.PropertyName)
            {
                _border.BackgroundColor = Element.BackgroundColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.BorderWidthProperty.PropertyName)
            {
                _border.BorderWidth = (int)(Element as Border).BorderWidth;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.CornersProperty.PropertyName)
            {
                _border.Corners = (Element as Border).Corners;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.StartColorProperty.PropertyName)
            {
                _border.StartColor = (Element as Border).StartColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.EndColorProperty.PropertyName)
            {
                _border.EndColor = (Element as Border).EndColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Components.UI.AppShell.Views.Border.AngleProperty.PropertyName)
            {
                _border.Angle = (float)(Element as Border).Angle;

                Background = _border.GetDrawable(Context);
            }
        }

		/// <summary>
		/// Empty so that base renderer color calls cannot replace the border drawable.
		/// </summary>
		public override void SetBackgroundColor(global::Android.Graphics.Color color)
		{
		}

		/// <summary>
		/// A disabled button returns false so the touch is not consumed. Down, Up and Cancel are
		/// consumed; any other action, moves included, is passed on.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (!Enabled) return false;

			switch (e.Action)
			{
				case MotionEventActions.Cancel:
					OnCancel();
					return true;
				case MotionEventActions.Down:
					_viewBounds = new Rectangle(Left, Top, Width, Height);
					OnDown();
					return true;
				case MotionEventActions.Up:
					// GetX and GetY are relative to this view, so adding Left and Top moves the
					// point into the parent coordinates of _viewBounds. With bounds at Left 10,
					// Top 20, size 100 by 40, a release at (50, 10) maps to (60, 30), inside, and
					// runs OnUp; a release at (120, 10) maps to (130, 30), outside, and cancels.
					if (!_viewBounds.Contains(Left + (int)e.GetX(), Top + (int)e.GetY()))
					{
						OnCancel();
					}
					else
					{
						OnUp();
					}
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Ends a press without a click.
		/// </summary>
		private void OnCancel()
		{
			if (Element == null) return;

			_wasDown = false;
			((IButtonController)Element).Up();
		}

		/// <summary>
		/// Sends Clicked instead of Up only when a press came first and the element is still
		/// enabled.
		/// </summary>
		private void OnUp()
		{
			if (Element == null) return;

			if (_wasDown && Element.IsEnabled)
			{
				_wasDown = false;
				((IButtonController)Element).Clicked();
			}
			else
			{
				((IButtonController)Element).Up();
			}
		}

		private void OnDown()
		{
			if (Element == null) return;

			_wasDown = true;
			((IButtonController)Element).Down();
		}
    }
}
