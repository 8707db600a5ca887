/*
 * Shows a two-port fiber panel in which each port has a fiber image that animates up or down, a
 * port number, an engine-mode label and an on/off switch. Callers use ShowEngines to set which
 * ports show and which switches are checked, AnimateConnect to move a fiber between its connected
 * and disconnected positions, and SetEngineMode to fill in the mode labels and the overall image.
 * Switch changes are forwarded through ToggleLeftEngine and ToggleRightEngine, and the switch is
 * disabled as each event fires. The animators are kept per engine index and cancelled on Dispose,
 * together with the switch handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using LANLADOR.Foundation.Common;
using Gemini.ExtensionMethods;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Views.ViewHelpers;

namespace Gemini.Views.Playground
{
    public class SingleFiberRogueView : RelativeLayout
    {
        public SingleFiberRogueView(Context context) : base(context)
        {
            Initialize(context);
        }

        public SingleFiberRogueView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public SingleFiberRogueView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private ImageView _fiber1Image;
        private ImageView _fiber2Image;
        private TextView _port1Number;
        private TextView _port2Number;
        private ImageView _pathPanelImage;
        private ImageView _rogueImage;
        private TextView _leftEngineMode;
        private TextView _rightEngineMode;
        private Switch _rightEngineToggle;
        private Switch _leftEngineToggle;
        public event EventHandler ToggleLeftEngine;
        public event EventHandler ToggleRightEngine;

        /// <summary>
        /// Top margins in pixels for the fiber image: the disconnected rest position and the
        /// connected position. These fields are static, so they are shared by every instance, and
        /// the large-layout branch in Initialize changes them for all views.
        /// </summary>
        private static int FiberDisconnectedTopPx = 120;
        /// <summary>
        /// Upper end of the disconnected bobbing animation. It is computed in Initialize as 66% of
        /// the way from disconnected to connected.
        /// </summary>
        private static int FiberDisconnectedAnimateTopPx;
        private static int FiberConnectedTopPx = 20;
        /// <summary>
        /// One animator per engine index, so that starting a new animation for an engine can pause
        /// the one it replaces.
        /// </summary>
        private Dictionary<int, ObjectAnimator> _animator = new Dictionary<int, ObjectAnimator>();
        /// <summary>
        /// Holds the margin proxy for the animation started most recently.
        /// </summary>
        private ViewMarginProxy _viewMarginProxy;
        
        private bool _disposed;

        private void Initialize(Context context)
        {
            var inflater = LayoutInflater.From(context);
            // The layout is inflated into this view, so the FindViewById calls below find its
            // children.
            inflater.Inflate(Resource.Layout.single_fiber_rogueview, this, true);
            
            _fiber1Image = FindViewById<ImageView>(Resource.Id.engine_0_fiber_image);
            _fiber2Image = FindViewById<ImageView>(Resource.Id.engine_1_fiber_image);
            _port1Number = FindViewById<TextView>(Resource.Id.engine_0_port_number);
            _port2Number = FindViewById<TextView>(Resource.Id.engine_1_port_number);
            
            _pathPanelImage = FindViewById<ImageView>(Resource.Id.engine_path_panel);

            _leftEngineMode = FindViewById<TextView>(Resource.Id.engine_mode_sm);
            _rightEngineMode = FindViewById<TextView>(Resource.Id.engine_mode_mm);

            _rogueImage = FindViewById<ImageView>(Resource.Id.rogue_image);

            // The path panel's Tag marks which layout variant was inflated. For the sw600dp-large
            // variant, the fiber uses smaller offsets, and it goes above its margin origin when
            // connected.
            if (string.Equals(_pathPanelImage.Tag.ToString(), "sw600dp-large",
                    StringComparison.OrdinalIgnoreCase))
            {
                FiberDisconnectedTopPx = 40;
                FiberConnectedTopPx = -60;
            }

            // With the defaults 120 and 20: 120 - 100 * 0.66 = 54. With the large values 40 and
            // -60: 40 - 100 * 0.66 = -26. The cast to int truncates any fraction.
            FiberDisconnectedAnimateTopPx =
                (int)(FiberDisconnectedTopPx - (FiberDisconnectedTopPx - FiberConnectedTopPx) * 0.66);

            _leftEngineToggle = FindViewById<Switch>(Resource.Id.sm_engine_toggle);
            _rightEngineToggle = FindViewById<Switch>(Resource.Id.mm_engine_toggle);
            // Unlike the remote view, this view attaches the switch handlers at construction, so
            // user toggles raise events immediately.
            SetEventHandlers();
        }

        private void SetEventHandlers()
        {
            _leftEngineToggle.CheckedChange += RaiseToggleLeftEngine;
            _rightEngineToggle.CheckedChange += RaiseToggleRightEngine;
        }

        public void SetRogueImage(List<OLTSEngine> currentOLTSEngines)
        {
            var rogueImage = currentOLTSEngines.GetRogueResourceId();
            using Drawable drawable = ContextCompat.GetDrawable(Context, rogueImage);
            _rogueImage.SetImageDrawable(drawable);
        }

        /// <summary>
        /// Detaches the handlers so that setting Checked below doesn't raise toggle events, then
        /// reattaches them at the end. A switch is checked when its port appears in the list. Both
        /// switches are disabled when bothSMAndMMExist is true and enabled otherwise.
        /// </summary>
        public void ShowEngines(List<OLTSEngine> activeOLTSEngines, bool bothSMAndMMExist = false)
        {
            UnSetEventHandlers();
            
            // If several engines share a port, the first one wins. A null list would fail here.
            var leftEngine = activeOLTSEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Left);
            var rightEngine = activeOLTSEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Right);

            _fiber1Image.Visibility = leftEngine != null ? ViewStates.Visible : ViewStates.Gone;
            _port1Number.Visibility = leftEngine != null ? ViewStates.Visible : ViewStates.Gone;

            _fiber2Image.Visibility = rightEngine != null ? ViewStates.Visible : ViewStates.Gone;
            _port2Number.Visibility = rightEngine != null ? ViewStates.Visible : ViewStates.Gone;

            _leftEngineToggle.Checked = leftEngine != null;
            _rightEngineToggle.Checked = rightEngine != null;
            _leftEngineToggle.Enabled = !bothSMAndMMExist;
            _rightEngineToggle.Enabled = !bothSMAndMMExist;
            
            SetEventHandlers();
        }

        public void DisableEngineToggleSwitch()
        {
            _leftEngineToggle.Enabled = false;
            _rightEngineToggle.Enabled = false;
        }

        public void EnableEngineToggleSwitch()
        {
            _leftEngineToggle.Enabled = true;
            _rightEngineToggle.Enabled = true;
        }

        /// <summary>
        /// An index other than 0 or 1 makes GetPortNumberForEngine return null. The resulting
        /// exception is caught and logged, and no text changes.
        /// </summary>
        public void UpdateFiberForEngine(int engine, string fiberText)
        {
            try
            {
                GetPortNumberForEngine(engine).Text = fiberText;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("Error updating the fiber for the engine={0}", e);
            }
        }

        /// <summary>
        /// Connected runs once over 1000 ms, moving the top margin from 120 to 20 with the default
        /// values. Disconnected moves it from 120 to 54 and back forever, because the repeat mode
        /// is Reverse and the count is Infinite. This gives a bobbing fiber.
        /// </summary>
        public void AnimateConnect(int engine, bool connected, FiberType fibertype)
        {
            try
            {
                if (_animator.ContainsKey(engine))
                {
                    // The previous animator for this engine is paused and then replaced in the
                    // dictionary below, so two animators don't move the same image.
                    _animator[engine].Pause();
                }

                _viewMarginProxy = null;
                switch (engine)
                {
                    case 0:
                        // The old drawable is cleared before the new one for the fiber type is
                        // set.
                        _fiber1Image.SetImageDrawable(null);
                        var fiber1Drawable = Utils.SetFiberDrawable(fibertype);
                        using (Drawable drawable = base.Context.Resources.GetDrawable(fiber1Drawable))
                        {
                            _fiber1Image.SetImageDrawable(drawable);
                        }
                        // ObjectAnimator drives the proxy's TopMargin property, and the proxy
                        // applies it to the image view's margin.
                        _viewMarginProxy = new ViewMarginProxy(_fiber1Image);
                        break;
                    case 1:
                        _fiber2Image.SetImageDrawable(null);
                        var fiber2Drawable = Utils.SetFiberDrawable(fibertype);
                        using (Drawable drawable = base.Context.Resources.GetDrawable(fiber2Drawable))
                        {
                            _fiber2Image.SetImageDrawable(drawable);
                        }
                        _viewMarginProxy = new ViewMarginProxy(_fiber2Image);
                        break;
                }

                // Connected animates from rest down to the connected position. Disconnected swings
                // between the partial position (54 by default) and the rest position (120 by
                // default).
                var startTop = connected ? FiberDisconnectedTopPx : FiberDisconnectedAnimateTopPx;
                var endTop = connected ? FiberConnectedTopPx : FiberDisconnectedTopPx;
                var animator = ObjectAnimator.OfInt(_viewMarginProxy, "TopMargin", startTop, endTop);
                animator.SetDuration(1000);
                animator.SetInterpolator(new DecelerateInterpolator());
                animator.RepeatCount = connected ? 0 : ValueAnimator.Infinite;
                animator.RepeatMode = ValueAnimatorRepeatMode.Reverse;
                // Stored before Start so that a later call for the same engine can pause it.
                _animator[engine] = animator;
                _animator[engine].Start();
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log($"Error updating the fiber for the engine={e}");
            }
        }

        /// <summary>
        /// Clears both labels first, so a port with no engine in the list shows empty text. A null
        /// list sets only the left label, to the Off mode text, and leaves the right one empty.
        /// </summary>
        public void SetEngineMode(List<OLTSEngine> currentEngines)
        {
            ClearEngineMode();

            // HasBothSMAndMM and SetRogueImage run before the null check, so both are invoked as
            // extension calls even when the list is null.
            var isDCQ = currentEngines.HasBothSMAndMM();
            SetRogueImage(currentEngines);
            if (currentEngines == null)
            {
                SetLeftEngineEngineMode(EngineModeType.Off, isDCQ);
                return;
            }
            var leftEngine = currentEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Left);
            if (leftEngine != null)
            {
                SetLeftEngineEngineMode(leftEngine.ModeType, isDCQ);
            }

            var rightEngine = currentEngines.FirstOrDefault(a => a.Port == PhysicalPorts.Right);
            if (rightEngine != null)
            {
                SetRightEngineEngineMode(rightEngine.ModeType, isDCQ);
            }
        }

        private void SetLeftEngineEngineMode(EngineModeType engineMode, bool isDCQ)
        {
            // The port is mapped to an engine index, which GetShortString uses together with isDCQ
            // to build the label text.
            var engineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Left);
            _leftEngineMode.Text = engineMode.GetShortString(engineIndex, isDCQ);
        }

        private void SetRightEngineEngineMode(EngineModeType engineMode, bool isDCQ)
        {
            var engineIndex = GeminiEngineUtility.GetEngineIndex(PhysicalPorts.Right);
            _rightEngineMode.Text = engineMode.GetShortString(engineIndex, isDCQ);
        }

        private void ClearEngineMode()
        {
            _leftEngineMode.Text = string.Empty;
            _rightEngineMode.Text = string.Empty;
        }

        private ImageView GetFiberImageForEngine(int engine)
        {
            switch (engine)
            {
                case 0:
                    return _fiber1Image;
                case 1:
                    return _fiber2Image;
                default:
                    return null;
            }
        }

        private TextView GetPortNumberForEngine(int engine)
        {
            switch (engine)
            {
                case 0:
                    return _port1Number;
                case 1:
                    return _port2Number;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Disables the switch that changed before raising the event. It stays disabled until
        /// EnableEngineToggleSwitch or ShowEngines enables it again.
        /// </summary>
        private void RaiseToggleLeftEngine(Object sender, EventArgs e)
        {
            _leftEngineToggle.Enabled = false;
            ToggleLeftEngine?.Invoke(sender, e);
        }

        private void RaiseToggleRightEngine(Object sender, EventArgs e)
        {
            _rightEngineToggle.Enabled = false;
            ToggleRightEngine?.Invoke(sender, e);
        }
        
        /// <summary>
        /// Checks the switches for null so the method can run when the fields are unset.
        /// </summary>
        private void UnSetEventHandlers()
        {
            if(_leftEngineToggle != null)
                _leftEngineToggle.CheckedChange -= RaiseToggleLeftEngine;
            if(_rightEngineToggle != null)
                _rightEngineToggle.CheckedChange -= RaiseToggleRightEngine;
        }
        /// <summary>
        /// The _disposed flag makes repeat calls return at once. On a managed dispose, the method
        /// detaches the switch handlers and cancels every stored animator, so none keeps updating a
        /// released view. It then drops the view references before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(_disposed)
                return;

            _disposed = true;
            
            if (disposing)
            {
                UnSetEventHandlers();

                foreach (var runningAnimator in _animator.Values)
                    runningAnimator.Cancel();
                _animator = null;
                _viewMarginProxy = null;
                _pathPanelImage = null;
                _fiber1Image = null;
                _fiber2Image = null;
                _leftEngineMode = null;
                _rightEngineMode = null;
                _leftEngineToggle = null;
                _rightEngineToggle = null;

                Logger.GetLogger().Log("Dispose() with no errors");
            }
            
            base.Dispose(disposing);
        }
    }
}
