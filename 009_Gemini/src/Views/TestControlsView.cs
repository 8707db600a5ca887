/*
 * A control strip with previous and next fiber arrows, a test button and a cancel button, each
 * raising an argument-free event. Testing and NotTesting switch between the running layout, where
 * only cancel shows, and the idle layout, where test shows and the arrows are optional. Both write
 * a timestamped log line. A test click becomes a RunTest event only while the device support
 * service reports a connected device; otherwise it opens RogueSelectActivity instead. Construction
 * ends in the idle state with the arrows hidden.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Activities;
using Gemini.Shared;

namespace Gemini.Views
{
    public class TestControlsView : LinearLayout
    {
        private IRogueDeviceSupportService _rogueDeviceSupportService;

        public new event Action FiberIncremented;
        public new event Action FiberDecremented;
        public new event Action RunTest;
        public new event Action CancelTest;

        private ImageButton _prevFiberBtn;
        private ImageButton _nextFiberBtn;
        private Button _testBtn;
        private Button _cancelBtn;

        public TestControlsView(Context context) : base(context)
        {
            Initialize(context);
        }

        public TestControlsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public TestControlsView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // Inflate the layout...
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.TestControls, this, true);

            _nextFiberBtn = view.FindViewById<ImageButton>(Resource.Id.nextFiberBtn);
            _prevFiberBtn = view.FindViewById<ImageButton>(Resource.Id.prevFiberBtn);
            _testBtn = view.FindViewById<Button>(Resource.Id.testBtn);
            _cancelBtn = view.FindViewById<Button>(Resource.Id.cancelBtn);

            // Resolved once at construction. Its IsDeviceConnected value is read again on every
            // test click.
            _rogueDeviceSupportService = ServiceLocator.Current.GetInstance<IRogueDeviceSupportService>();

            // The null-conditional invoke makes a click with no subscriber do nothing.
            _nextFiberBtn.Click += (a, b) => FiberIncremented?.Invoke();
            _prevFiberBtn.Click += (a, b) => FiberDecremented?.Invoke();
            _testBtn.Click += OnTestClick;
            _cancelBtn.Click += OnCancelTestClick;

            NotTesting(false);
        }

        private void OnTestClick(object sender, EventArgs e)
        {
            // no rogue connected, request to connect, don't run the test
            if (!_rogueDeviceSupportService.IsDeviceConnected)
            {
                // Returns right after starting the selection screen, so this click never raises
                // RunTest and the user must tap again once a device is connected.
                Context.StartActivity(typeof(RogueSelectActivity));
                return;
            }

            if (RunTest != null)
            {
                // The log line carries the thread id, milliseconds since DateTime.MinValue and a
                // formatted local time, so lines under this tag can be ordered and compared across
                // threads.
                var id = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Android.Util.Log.Info("TURBO_TIMING", $"TestControlsView.OnTestClick/{id} about to call RunTest |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

                RunTest();
            }
        }

        private void OnCancelTestClick(object sender, EventArgs e)
        {
            CancelTest?.Invoke();
        }

        public void NotTesting(bool withFiberNav = false)
        {
            var id = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Android.Util.Log.Info("TURBO_TIMING", $"TestControlsView.NotTesting/{id} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            // withFiberNav decides whether the arrows show. The default, false, hides them.
            _prevFiberBtn.Visibility = withFiberNav ? ViewStates.Visible : ViewStates.Gone;
            _nextFiberBtn.Visibility = withFiberNav ? ViewStates.Visible : ViewStates.Gone;

            // Idle means test is shown and cancel is gone.
            _testBtn.Visibility = ViewStates.Visible;
            _cancelBtn.Visibility = ViewStates.Gone;
        }
        public void Testing()
        {
            var id = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Android.Util.Log.Info("TURBO_TIMING", $"TestControlsView.Testing/{id} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            // While testing, fiber navigation and the test button are hidden, and only cancel
            // remains.
            _prevFiberBtn.Visibility = ViewStates.Gone;
            _nextFiberBtn.Visibility = ViewStates.Gone;

            _testBtn.Visibility = ViewStates.Gone;
            _cancelBtn.Visibility = ViewStates.Visible;
        }

        public void HideRun()
        {
            // Invisible keeps the button's space, unlike the Gone used elsewhere, so the
            // surrounding layout does not shift.
            _testBtn.Visibility = ViewStates.Invisible;
        }

        public void ShowTest()
        {
            // Hides cancel and shows test, leaving the arrow buttons as they were.
            HideCancel();
            _testBtn.Visibility = ViewStates.Visible;
        }

        public void HideCancel()
        {
            _cancelBtn.Visibility = ViewStates.Gone;
        }
    }
}
