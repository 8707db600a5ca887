/*
 * Shows a fiber image inside a RelativeLayout and moves it up and down by animating its top margin
 * through a ViewMarginProxy. Every constructor inflates the layout, sets the single-mode drawable
 * as the default image and calls Disconnect, so a new view starts in the looping disconnected
 * animation. Connect and Disconnect both go through Animate, which replaces any animator that is
 * still running, so only one animator drives the margin at a time. SetImageResource and
 * RemoveDrawable change only the image that is drawn.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Models.Constants;
using Android.Animation;
using Android.Views;
using Android.Views.Animations;
using Gemini.Views.ViewHelpers;

namespace Gemini.Views
{
    public class FiberView : RelativeLayout
    {
        /// <summary>
        /// Top margins in pixels. 80 is the resting disconnected position, and the negative
        /// connected value moves the image above its laid-out top.
        /// </summary>
        private const int FiberDisconnectedTopPx = 80;
        private const int FiberConnectedTopPx = -30;

        /// <summary>
        /// ObjectAnimator looks up this property name on the proxy, so it must match the proxy's
        /// TopMargin member.
        /// </summary>
        private readonly string PROPERTY_TO_ANIMATE = "TopMargin";
        private readonly int FiberDisconnectedAnimateTopPx = 7;

        private ObjectAnimator _animator;
        private ImageView _fiber;
        private ViewMarginProxy _fiberProxy;

        public FiberView(Context context) : base(context)
        {
            Initialize();
        }

        public FiberView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FiberView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Inflate the layout...
            LayoutInflater.From(Context).Inflate(Resource.Layout.fibervisual, this, true);

            GetViewReferences();
            ConfigViews();

            Disconnect();
        }

        private void GetViewReferences()
        {
            _fiber = FindViewById<ImageView>(Resource.Id.fiber);
        }

        private void ConfigViews()
        {
            // Set the fiber type defaul to Single Mode
            _fiber.SetImageResource(Utils.SetFiberDrawable(FiberType.SMF));
            // The proxy is created only after _fiber is found, and Animate targets it, so
            // Initialize must call Disconnect after ConfigViews.
            _fiberProxy = new ViewMarginProxy(_fiber);
        }

        public void Connect()
        {
            Animate(true);
        }

        public void Disconnect()
        {
            Animate(false);
        }

        public void RemoveDrawable()
        {
            Animate(false);
            // The animation keeps looping after the image is cleared, so the margin still moves
            // while nothing is drawn.
            _fiber.SetImageDrawable(null);
        }

        public void SetImageResource(FiberMode fiberMode)
        {
            if (_fiber == null)
                return;
            // Only the first fiber type listed for the mode is used. If the list is null or empty,
            // null is passed to Utils.SetFiberDrawable.
            var listFiberType = FiberType.GetValuesByMode(fiberMode);
            FiberType fiberType = null;

            if (listFiberType != null && listFiberType.Count > 0)
                fiberType = listFiberType[0];

            _fiber.SetImageResource(Utils.SetFiberDrawable(fiberType));
        }

        private void Animate(bool connected)
        {
            // FiberArt is lying at the bottom (off-screen)
            var start = connected ? FiberDisconnectedTopPx : FiberDisconnectedAnimateTopPx;
            var end = connected ? FiberConnectedTopPx : FiberDisconnectedTopPx;

            // The old animator is stopped and released first. Otherwise an endless disconnected
            // loop would keep setting the margin alongside the new animation.
            if (_animator != null)
            {
                _animator.Pause();
                _animator.Cancel();
                _animator.Dispose();
            }

            _animator = ObjectAnimator.OfInt(_fiberProxy, PROPERTY_TO_ANIMATE, start, end);

            _animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;
            // When connected, there is one decelerating pass from 80 to -30. When disconnected, -1
            // repeats forever and Reverse makes each one-second pass swing 7 to 80, then 80 to 7.
            _animator.RepeatCount = connected ? 0 : -1;
            _animator.SetDuration(1000);
            _animator.SetInterpolator(new DecelerateInterpolator());
            _animator.Start();
        }
    }
}
