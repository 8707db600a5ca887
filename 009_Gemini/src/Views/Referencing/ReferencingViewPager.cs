/*
 * When its height is unspecified or at-most, this ViewPager sizes itself to its tallest child page
 * instead of taking the available height. With an exact height it measures the usual way.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace Gemini.Views.Referencing
{
    public class ReferencingViewPager : ViewPager
    {
        public ReferencingViewPager(Context context): base(context)
        {
            Initialize();
        }

        public ReferencingViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
                
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);
            // int.MinValue is the bit value of Android's AT_MOST mode, so this branch covers both
            // wrap_content and unspecified heights.
            if (heightMode == MeasureSpecMode.Unspecified || (int)heightMode == int.MinValue)
            {
                // Measuring once first lets the pager create its child pages before they are
                // measured below.
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

                int currentViewHeight = 0;
                for (int i = 0; i < ChildCount; i++)
                {
                    View child = GetChildAt(i);
                    // Each child is measured with an unspecified height to get its natural height.
                    // Children of 120 and 300 pixels give the pager an exact 300, and with no
                    // children the height is 0.
                    child.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0,MeasureSpecMode.Unspecified));
                    int cardHeight = child.MeasuredHeight;
                    if (cardHeight > currentViewHeight)
                        currentViewHeight = cardHeight;
                }
                heightMeasureSpec = MeasureSpec.MakeMeasureSpec(currentViewHeight, MeasureSpecMode.Exactly);
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
