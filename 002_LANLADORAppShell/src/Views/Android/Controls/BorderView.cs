/*
 * Provides a FrameLayout whose background is a Border drawable configured from the Border
 * styleable attributes in layout XML. Only width, radius, border colour and background colour are
 * read. The gradient colours keep their default, fully transparent value, so Border always takes
 * its solid-fill path here.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace LANLADOR.AppShell.Views.Android.Controls
{
   public class BorderView : FrameLayout
   {
      /// <summary>
      /// Instances created in code get no border background.
      /// </summary>
      public BorderView(Context context) : base(context)
      {
      }

      public BorderView(Context context, IAttributeSet attrs) : base(context, attrs)
      {
         var attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.Border, 0, 0);

         try
         {
            // BorderWidth is a dimension in pixels, truncated to int. BorderRadius is divided by
            // density to go back to dp: 8dp on a density-2 screen reads as 16px and is stored as
            // 8.
            var border = new Border
            {
               BorderWidth    = (int)attributes.GetDimension(Resource.Styleable.Border_BorderWidth, 0.0f),
               BorderRadius   = attributes.GetDimension(Resource.Styleable.Border_BorderRadius, 0.0f) / context.Resources.DisplayMetrics.Density,
               BorderColor    = attributes.GetColor(Resource.Styleable.Border_BorderColor, (int)global::Android.Graphics.Color.Transparent),
               BackgroundColor = attributes.GetColor(Resource.Styleable.Border_BackgroundColor, (int)global::Android.Graphics.Color.Transparent),
               Corners        = Components.UI.AppShell.Views.Corners.All
            };
            Background = border.GetDrawable(Context);
         }
         finally
         {
            // Recycling in finally releases the TypedArray even when building the drawable throws.
            attributes.Recycle();
         }
      }

      public BorderView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
      {
         var attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.Border, 0, 0);

         try
         {
            var border = new Border
            {
               BorderWidth     = (int)attributes.GetDimension(Resource.Styleable.Border_BorderWidth, 0.0f),
               BorderRadius    = attributes.GetDimension(Resource.Styleable.Border_BorderRadius, 0.0f) / context.Resources.DisplayMetrics.Density,
               BorderColor     = attributes.GetColor(Resource.Styleable.Border_BorderColor, (int)global::Android.Graphics.Color.Transparent),
               BackgroundColor = attributes.GetColor(Resource.Styleable.Border_BackgroundColor, (int)global::Android.Graphics.Color.Transparent),
               Corners         = Components.UI.AppShell.Views.Corners.All
            };
            Background = border.GetDrawable(Context);
         }
         finally
         {
            attributes.Recycle();
         }
      }

      /// <summary>
      /// Used by the runtime to wrap an existing Java view instance.
      /// </summary>
      public BorderView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
      {
      }
   }
}
