/*
 * A five-button control bar for running a test. Each button's click raises its matching event only
 * when a handler is attached, so a button with no subscriber does nothing. EmptyState,
 * SwitchInProgress and SwitchFinished set the run, cancel, retest and finish buttons so that one
 * stage's buttons show at a time. The pause button is hidden at inflation, and none of these
 * methods shows it. Until the first of them is called, visibility is whatever the layout defines.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Gemini.Views
{
    public class TestControlMpo : RelativeLayout
    {
        /// <summary>
        /// Events carry no arguments. The view only raises them and leaves the test logic to
        /// subscribers.
        /// </summary>
        public new event Action RunTest;
        public new event Action CancelTest;
        public new event Action PauseTest;
        public new event Action FinishTest;
        public new event Action ReTest;

        private Button _pauseBtn;
        private Button _finishBtn;
        private Button _reTestBtn;
        private Button _runTest;
        private Button _cancelTest;

        public TestControlMpo(Context context) : base(context)
        {
            Initialize(context);
        }

        public TestControlMpo(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public TestControlMpo(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // Inflate the layout...
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.MpoTestControl, this, true);

            _runTest = view.FindViewById<Button>(Resource.Id.testBtn);
            _runTest.Click += (sender, e) =>
            {
                if (RunTest != null)
                {
                    RunTest();
                }
            };

            _cancelTest = view.FindViewById<Button>(Resource.Id.cancelBtn);
            _cancelTest.Click += (sender, e) =>
            {
                if (CancelTest != null)
                {
                    CancelTest();
                }
            };

            _pauseBtn = view.FindViewById<Button>(Resource.Id.pauseBtn);
            // None of the state methods below shows this button, so PauseTest cannot fire while it
            // stays hidden.
            _pauseBtn.Visibility = ViewStates.Gone;
            _pauseBtn.Click += (sender, e) =>
            {
                if (PauseTest != null)
                {
                    PauseTest();
                }
            };

            _finishBtn = view.FindViewById<Button>(Resource.Id.finishBtn);
            _finishBtn.Click += (sender, e) =>
            {
                if (FinishTest != null)
                {
                    FinishTest();
                }
            };

            _reTestBtn = view.FindViewById<Button>(Resource.Id.retestBtn);

            // A label longer than 14 characters is aligned to the top center instead of being
            // fully centered.
            if (_reTestBtn.Text.Length > 14)
            {
                _reTestBtn.Gravity = Android.Views.GravityFlags.CenterHorizontal | Android.Views.GravityFlags.Top;
            }
            else {
                _reTestBtn.Gravity = Android.Views.GravityFlags.Center;

            }

            _reTestBtn.Click += (sender, e) =>
            {
                if (ReTest != null)
                {
                    ReTest();
                }
            };
        }

        /// <summary>
        /// Each helper uses Gone, so a hidden button gives up its layout space.
        /// </summary>
        private void EmptyGroupVisibility(bool visible)
        {
            _runTest.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void InProgressVisibility(bool visible)
        {
            _cancelTest.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        private void FinishedVisibility(bool visible)
        {
            _reTestBtn.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            _finishBtn.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        //----------------------------------------------------------
        // Make UI state changes

        public void SwitchInProgress()
        {
            // While a test runs, only Cancel shows.
            EmptyGroupVisibility(false);
            InProgressVisibility(true);
            FinishedVisibility(false);
        }

        public void SwitchFinished()
        {
            // After a test, Retest and Finish show together.
            EmptyGroupVisibility(false);
            InProgressVisibility(false);
            FinishedVisibility(true);
        }

		public void EmptyState()
		{
			// With nothing tested yet, only Run shows.
			EmptyGroupVisibility(true);
			InProgressVisibility(false);
			FinishedVisibility(false);
		}
    }
}
