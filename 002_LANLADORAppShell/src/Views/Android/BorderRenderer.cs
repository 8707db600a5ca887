/*
 * Draws a Border element on Android by copying its colors, width, radius, gradient ends, corners
 * and angle into a Controls.Border helper and setting the drawable it builds as the view's
 * background. The helper is created on the first attach and reused. Each later property change
 * updates one value on it and rebuilds the whole drawable.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.Graphics.Drawables;

using LANLADOR.Components.UI.AppShell.Views;

namespace LANLADOR.AppShell.Views.Android
{
    public class BorderRenderer : VisualElementRenderer<Border>
    {
        #region Fields

        /// <summary>
        /// Holds the current border settings; null until an element has been attached.
        /// </summary>
        private Views.Android.Controls.Border _border;

        #endregion

        public BorderRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Border> e)
        {
            base.OnElementChanged(e);

            // With no element attached, the previous background stays in place.
            if (Element != null)
            {
                if (_border == null)
                {
                    _border = new Views.Android.Controls.Border();
                }

                _border.BackgroundColor = Element.BackgroundColor.ToAndroid();
                _border.BorderColor = Element.BorderColor.ToAndroid();
                // Width is truncated to whole pixels, so 2.7 becomes 2.
                _border.BorderWidth = (int)(Element.BorderWidth);
                _border.BorderRadius = (float)Element.BorderRadius;
                _border.StartColor = Element.StartColor.ToAndroid();
                _border.EndColor = Element.EndColor.ToAndroid();
                _border.Corners = Element.Corners;
                _border.Angle = (float)Element.Angle;

                Background = _border.GetDrawable(Context);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes before the first attach or after detach are ignored.
            if (_border == null || Element == null) return;

            if (e.PropertyName == Border.BorderColorProperty.PropertyName)
            {
                _border.BorderColor = Element.BorderColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.BorderRadiusProperty.PropertyName)
            {
                // Here the radius is truncated to an integer, so 4.5 becomes 4, while
                // OnElementChanged keeps the fraction.
                _border.BorderRadius = (int)Element.BorderRadius;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.BackgroundColorProperty.PropertyName)
            {
                _border.BackgroundColor = Element.BackgroundColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.BorderWidthProperty.PropertyName)
            {
                _border.BorderWidth = (int)Element.BorderWidth;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.CornersProperty.PropertyName)
            {
                _border.Corners = Element.Corners;

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.StartColorProperty.PropertyName)
            {
                _border.StartColor = Element.StartColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.EndColorProperty.PropertyName)
            {
                _border.EndColor = Element.EndColor.ToAndroid();

                Background = _border.GetDrawable(Context);
            }
            else if (e.PropertyName == Border.AngleProperty.PropertyName)
            {
                _border.Angle = (float)Element.Angle;

                Background = _border.GetDrawable(Context);
            }
        }

        /// <summary>
        /// Empty so that color calls from the base renderer do not replace the border drawable; the
        /// background color reaches the view only through _border.
        /// </summary>
        public override void SetBackgroundColor(global::Android.Graphics.Color color) { }
    }
}
