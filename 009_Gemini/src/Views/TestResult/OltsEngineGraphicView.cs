/*
 * Draws up to two fiber connectors with port labels and animates each fiber moving up or down
 * according to its connection state. Engines are numbered 0 and 1, and two private lookups map
 * each number to its image and its label. AnimateConnect keeps one running animator per engine in
 * a dictionary and pauses the old one before starting a new one, so animations on the same fiber
 * never overlap. ShowEngines controls how many fibers are visible, and UpdateFiberForEngine sets
 * the text of a port label. Errors from both public updaters are caught and logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Gemini.Models.Constants;
using Gemini.Views.ViewHelpers;
using LANLADOR.Foundation.Common;


namespace Gemini.Views.TestResult
{
    public class OltsEngineGraphicView : RelativeLayout
    {
        /// <summary>
        /// Top margin, in pixels, of a fiber at rest while disconnected; FiberConnectedTopPx is the
        /// margin once it is plugged in.
        /// </summary>
        static int FiberDisconnectedTopPx = -48;
        static int FiberConnectedTopPx = -154;
        /// <summary>
        /// Margin where the disconnected bounce starts: -48 - (-48 - -154) * 0.66 = -48 - 69.96 =
        /// -117.96, and the int cast truncates that to -117.
        /// </summary>
        static int FiberDisconnectedAnimateTopPx = (int)(FiberDisconnectedTopPx - (FiberDisconnectedTopPx - FiberConnectedTopPx) * .66);
        private ImageView _fiber1Image;
        private ImageView _fiber2Image;
        private TextView _port1Number;
        private TextView _port2Number;
        /// <summary>
        /// Animator last started for each engine number, kept so the next AnimateConnect call can
        /// pause it.
        /// </summary>
        private Dictionary<int, ObjectAnimator> _animator = new Dictionary<int, ObjectAnimator>();

        public OltsEngineGraphicView(Context context) : base(context)
        {
            Initialize(context);
        }
        public OltsEngineGraphicView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public OltsEngineGraphicView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Constructor that wraps an existing Java handle; Initialize is not run here, so none of
        /// the child views are looked up.
        /// </summary>
        public OltsEngineGraphicView(IntPtr pointer, JniHandleOwnership jni) : base(pointer, jni)
        {
        }

        private void Initialize(Context context)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.olts_engine_graphic, this, true);
            _fiber1Image = FindViewById<ImageView>(Resource.Id.fiber1);
            _fiber2Image = FindViewById<ImageView>(Resource.Id.fiber2);
            _port1Number = FindViewById<TextView>(Resource.Id.port1number);
            _port2Number = FindViewById<TextView>(Resource.Id.port2number);
        }

        /// <summary>
        /// 0 or less hides both fibers and labels, 1 shows only the first pair, and 2 or more shows
        /// both.
        /// </summary>
        public void ShowEngines(int engineCount)
        {
            _fiber1Image.Visibility = engineCount > 0 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            _port1Number.Visibility = engineCount > 0 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

            _fiber2Image.Visibility = engineCount > 1 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            _port2Number.Visibility = engineCount > 1 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// An engine number other than 0 or 1 gives a null label, and the resulting exception is
        /// logged instead of thrown.
        /// </summary>
        public void UpdateFiberForEngine(int engine, string fiberText)
        {
            try
            {
                GetPortNumberForEngine(engine).Text = fiberText;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log($"Error updating the fiber for the engine={e}");
            }
        }

        /// <summary>
        /// Connected: one 1000 ms slide of the top margin from -48 to -154. Disconnected: an
        /// endless bounce between -117 and -48, because RepeatCount -1 repeats forever and Reverse
        /// mode plays every other pass backwards.
        /// </summary>
        public void AnimateConnect(int engine, bool connected, FiberType fibertype)
        {
            try
            {
                // Pause the previous animator for this engine so it stops writing to the same
                // margin as the new one.
                if (_animator.ContainsKey(engine))
                {
                    _animator[engine].Pause();
                }


                var fiberImage = GetFiberImageForEngine(engine);
                fiberImage.SetImageResource(Utils.SetFiberDrawable(fibertype));
                // The animator updates a property named "TopMargin" on this proxy, which wraps the
                // fiber image, rather than changing the image's layout directly.
                var viewMargin = new ViewMarginProxy(fiberImage);

                var fromMargin = connected ? OltsEngineGraphicView.FiberDisconnectedTopPx : OltsEngineGraphicView.FiberDisconnectedAnimateTopPx;
                var toMargin = connected ? OltsEngineGraphicView.FiberConnectedTopPx : FiberDisconnectedTopPx;
                var animator = ObjectAnimator.OfInt(viewMargin, "TopMargin", fromMargin, toMargin);
                animator.SetDuration(1000);
                animator.SetInterpolator(new DecelerateInterpolator());
                animator.RepeatCount = connected ? 0 : -1;
                animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;

                animator.Start();

                // Replace the dictionary entry so the next call pauses this animator.
                _animator[engine] = animator;


            }
            catch (System.Exception e)
            {
                Logger.GetLogger().Log("Error animating the contact={0}", e);
            }
        }

        /// <summary>
        /// Any engine number other than 0 or 1 returns null, and callers rely on their catch blocks
        /// to handle it.
        /// </summary>
        private ImageView GetFiberImageForEngine(int engine)
        {
            if (engine == 0)
                return _fiber1Image;

            if (engine == 1)
                return _fiber2Image;

            return null;
        }

        private TextView GetPortNumberForEngine(int engine)
        {
            if (engine == 0)
                return _port1Number;

            if (engine == 1)
                return _port2Number;

            return null;
        }
    }
}
