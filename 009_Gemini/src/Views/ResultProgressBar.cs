/*
 * Wraps one ProgressBar that shows two stacked results. Primary progress holds the fail percentage
 * and secondary progress holds pass plus fail, so the pass share appears as the band beyond the
 * fail share. SetProgress applies the values at once, while AnimateProgress cancels any running
 * animators and animates both values to their new targets over 250 ms. SetRunning switches
 * indeterminate mode, which SetProgress turns back off.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace Gemini.Views
{
	public class ResultProgressBar : FrameLayout
	{
		protected internal virtual ProgressBar PassFailProgress { get; set; }

		protected internal ObjectAnimator _passProgressAnimator;
		protected internal ObjectAnimator _failProgressAnimator;

		public ResultProgressBar(Context context) : base(context)
		{
			Initialize();
		}

		public ResultProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ResultProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Inflate the layout...
			LayoutInflater.From(Context).Inflate(Resource.Layout.testresultprogress, this, true);

			// Get the views from the layout...
			PassFailProgress = FindViewById<ProgressBar>(Resource.Id.passfailprogress);
		}

		public void SetRunning(bool running)
		{
			// True shows the indeterminate animation; false returns the bar to its stored progress
			// values.
			PassFailProgress.Indeterminate = running;
		}

		public void SetProgress(long pass, long fail, long total)
		{
            var progressValues = CalcFailPassPercent(pass, fail, total);

            PassFailProgress.Indeterminate = false;
			PassFailProgress.Progress = progressValues.Item1;
			PassFailProgress.SecondaryProgress = progressValues.Item2;
        }

		public void AnimateProgress(long pass, long fail, long total)
		{
            var progressValues = CalcFailPassPercent(pass, fail, total);

            // Cancel stops the old animation where it is, so the new one starts from the partly
            // animated value.
            if (_passProgressAnimator != null)
            {
                _passProgressAnimator.Cancel();
                // Don't call _passProgressAnimator.Dispose() here as it will
                // cause mysterious FATAL EXCEPTIONS on the next call to _passProgressAnimator.Cancel()
            }

            if (_failProgressAnimator != null)
            {
                _failProgressAnimator.Cancel();
                // Don't call _failProgressAnimator.Dispose() here as it will
                // cause mysterious FATAL EXCEPTIONS on the next call to _failProgressAnimator.Cancel()
            }

            // Fail needed to draw first so it draws over the pass
            _failProgressAnimator = CreateAnimator(progressValues.Item1, "progress");
            _passProgressAnimator = CreateAnimator(progressValues.Item2, "secondaryProgress");
        }

	    /// <summary>
	    /// Forwards the tuple as pass, fail and total, in that order.
	    /// </summary>
	    public void AnimateProgress(Tuple<int, int, int> passFailTotal)
	    {
	        AnimateProgress(passFailTotal.Item1, passFailTotal.Item2, passFailTotal.Item3);
	    }

		private Tuple<int, int> CalcFailPassPercent(long pass, long fail, long total)
		{
			// A total of 0 is treated as 1 so the division is defined. Pass and fail of 0 then
			// give (0, 0).
			if (total == 0)
			{
				total = 1;
			}
			// Pass rounds up while fail truncates. For example, pass 3, fail 1 and total 7 give 43
			// and 14, returned as (14, 57).
			var passPercent = (int)Math.Ceiling(100.0 * pass / total);
			var failPercent = (int)((100.0 * fail) / total);

			return Tuple.Create(failPercent, passPercent + failPercent);
		}

		public ObjectAnimator CreateAnimator(int amount, string property, ProgressBar customProgress = null)
		{
			// Given one value, ObjectAnimator starts from the property's current value and ends at
			// amount. The property names resolve to setProgress and setSecondaryProgress.
			// customProgress lets a caller animate another bar instead.
			var animator = ObjectAnimator.OfInt(customProgress ?? PassFailProgress, property, amount);
			animator.SetDuration(250);
			animator.SetInterpolator(new DecelerateInterpolator());
			animator.Start();
			return animator;
		}
	}
}
