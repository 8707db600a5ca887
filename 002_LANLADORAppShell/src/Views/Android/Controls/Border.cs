/*
 * Builds a rectangular GradientDrawable with a stroke and corner radii from the colour, border and
 * corner settings. It uses a solid fill when either gradient colour is fully transparent and a
 * linear two-colour gradient otherwise. The drawable is created lazily and reused, so repeated
 * calls return and modify the same instance.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using LANLADOR.Components.UI.AppShell.Views;
using Color = Android.Graphics.Color;

namespace LANLADOR.AppShell.Views.Android.Controls
{
   public class Border
   {
      GradientDrawable _drawable;

      public Drawable GetDrawable(Context context)
      {
         if (StartColor.A == 0 || EndColor.A == 0)
         {
            // With no visible gradient, stroke or background there is nothing to draw, so null is
            // returned and the cached drawable is dropped; for example, default colours with width
            // 0 give null.
            if (BorderWidth == 0 || BorderColor.A == 0)
            {
               if (BackgroundColor.A == 0)
               {
                  _drawable = null;

                  return null;
               }
            }

            CreateGradient();
            _drawable.SetColor(BackgroundColor);
         }
         else
         {
            CreateGradient();
            _drawable.SetColors(new int[] { StartColor, EndColor });
            // The gradient direction comes from Angle through the ToOrientation extension.
            _drawable.SetOrientation(Angle.ToOrientation());
         }

         _drawable.SetStroke(BorderWidth, BorderColor);
         _drawable.SetCornerRadii(Corners.ToRadii(BorderRadius, context));

         return _drawable;
      }

      void CreateGradient()
      {
         if (_drawable == null)
         {
            _drawable = new GradientDrawable();
            _drawable.SetShape(ShapeType.Rectangle);
            _drawable.SetGradientType(GradientType.LinearGradient);
         }
      }

      public Color BorderColor { get; set; }

      public Color BackgroundColor { get; set; }

      public Color StartColor { get; set; }

      public Color EndColor { get; set; }

      public float BorderRadius { get; set; }

      public int   BorderWidth { get; set; }

      public float Angle { get; set; }

      public Corners Corners { get; set; }
   }
}
