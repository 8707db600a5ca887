/*
 * Draws a two-engine panel in which each engine has a fiber graphic, connect instructions, a label
 * and an on/off switch, plus an overall image chosen from the engine list. The view starts in the
 * no-hardware state. Callers then use ShowAvailableEngines to show the ports that exist and
 * SetActiveEngines to set the fiber mode and switch states. User toggles reach callers through
 * ToggleLeftEngine and ToggleRightEngine. Each switch is disabled as its event fires and is
 * enabled again by EnableEngineToggleSwitch or by a disconnect. Switch handlers are attached only
 * by SetActiveEngines, so no toggle events fire before its first call.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.ExtensionMethods;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Views.Playground
{
    public class RemoteModeRogueView : RelativeLayout
    {
        public RemoteModeRogueView(Context context) : base(context)
        {
            Initialize(context);
        }

        public RemoteModeRogueView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RemoteModeRogueView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Engine index 0 is the left port and index 1 is the right port throughout this view.
        /// </summary>
        private FiberView _engine0FiberView;
        private FiberView _engine1FiberView;
        private TextView _leftEngineConnectInstructions;
        private TextView _rightEngineConnectInstructions;

        private TextView _engine0Label;
        private TextView _engine1Label;
        private Switch _rightEngineToggle;
        /// <summary>
        /// The left switch is bound to the sm_engine_toggle id and the right switch to
        /// mm_engine_toggle.
        /// </summary>
        private Switch _leftEngineToggle;
        private ImageView _rogueImage;
        public event EventHandler ToggleLeftEngine;
        public event EventHandler ToggleRightEngine;

        /// <summary>
        /// Inflates the layout before hiding everything, because ShowNoHardwareState uses the
        /// fields that SetViewReferences fills.
        /// </summary>
        private void Initialize(Context context)
        {
            SetViewReferences(context);
            ShowNoHardwareState();
        }

        private void SetViewReferences(Context context)
        {
            var inflater = LayoutInflater.From(context);
            // Passing this with attachToRoot true puts the layout's views inside this
            // RelativeLayout, so the FindViewById calls below search them.
            inflater.Inflate(Resource.Layout.remote_mode_rogueview, this, true);

            _engine0FiberView = FindViewById<FiberView>(Resource.Id.engine_0_fiber_view);
            _engine1FiberView = FindViewById<FiberView>(Resource.Id.engine_1_fiber_view);
            _leftEngineConnectInstructions = FindViewById<TextView>(Resource.Id.left_engine_connect_instructions);
            _rightEngineConnectInstructions = FindViewById<TextView>(Resource.Id.right_engine_connect_instructions);
            _engine0Label = FindViewById<TextView>(Resource.Id.engine_0_label);
            _engine1Label = FindViewById<TextView>(Resource.Id.engine_1_label);
            _leftEngineToggle = FindViewById<Switch>(Resource.Id.sm_engine_toggle);
            _rightEngineToggle = FindViewById<Switch>(Resource.Id.mm_engine_toggle);
            _rogueImage = FindViewById<ImageView>(Resource.Id.rogue_image);
        }

        /// <summary>
        /// Toggles the active state of the given Engine
        /// </summary>
        /// <param name="engine">Engine to toggle</param>
        /// <param name="isConnected">Flag indicating whether the engine is turned on</param>
        public void ChangeEngineState(int engine, bool isConnected)
        {
            // Only the fiber view and, on disconnect, the switches change. Visibility and the
            // switches' checked state are not touched here.
            if (isConnected)
            {
                ConnectEngine(engine);
            }
            else
            {
                DisconnectEngine(engine);
            }
        }

        private void ConnectEngine(int engine)
        {
            // Indices other than 0 and 1 are ignored.
            if (engine == 0)
            {
                _engine0FiberView.Connect();
            }
            else if (engine == 1)
            {
                _engine1FiberView.Connect();
            }
        }

        private void DisconnectEngine(int engine)
        {
            // Re-enables both switches, not only the one for this engine, on every disconnect
            // call, even for an unknown index. This undoes the disable done in
            // RaiseToggleLeftEngine or RaiseToggleRightEngine.
            EnableEngineToggleSwitch();
            
            if (engine == 0)
            {
                _engine0FiberView.Disconnect();
            }
            else if (engine == 1)
            {
                _engine1FiberView.Disconnect();
            }
        }

        public void UpdateInstruction(int engineIndex, string instructionText)
        {
            // Null or empty text is ignored, so the earlier instruction stays on screen.
            if (string.IsNullOrEmpty(instructionText))
            {
                return;
            }

            // Any index other than 0 selects the right-hand instructions, including negative or
            // out-of-range values.
            var connectInstructions = engineIndex == 0
                ? _leftEngineConnectInstructions
                : _rightEngineConnectInstructions;

            connectInstructions.Text = instructionText;
        }

        /// <summary>
        /// Rebuilds the switch and fiber state from the Engine flags. For example, with only the
        /// LeftEngine bit set, the left fiber gets the fiberMode image and its switch is checked
        /// and enabled. The right fiber and its instructions are hidden, and the right switch is
        /// unchecked and disabled.
        /// </summary>
        public void SetActiveEngines(Engine engine, FiberMode fiberMode)
        {
            // Handlers are detached while Checked is assigned below, so these programmatic changes
            // don't raise ToggleLeftEngine or ToggleRightEngine.
            DisableEventHandlersEngineSwitch();

            // Both fibers are disconnected first so that an engine left out of the new flags does
            // not keep its connected graphic.
            _engine0FiberView.Disconnect();
            _engine1FiberView.Disconnect();

            // A nonzero bitwise AND means the flag is set, so a value holding both flags activates
            // both engines.
            var engine0Active = (engine & Engine.LeftEngine) > 0;
            var engine1Active = (engine & Engine.RightEngine) > 0;

            // Both switches are cleared first, so only the active engines end up checked.
            _leftEngineToggle.Checked = false;
            _rightEngineToggle.Checked = false;

            _leftEngineToggle.Enabled = engine0Active;
            _rightEngineToggle.Enabled = engine1Active;
            
            if (engine0Active)
            {
                _engine0FiberView.SetImageResource(fiberMode);
                _leftEngineToggle.Checked = true;

            }

            if (engine1Active)
            {
                _engine1FiberView.SetImageResource(fiberMode);
                _rightEngineToggle.Checked = true;
            }

            // Switch visibility is not set here. ShowAvailableEngines controls it.
            _engine0FiberView.Visibility = engine0Active ? ViewStates.Visible : ViewStates.Gone;
            _engine1FiberView.Visibility = engine1Active ? ViewStates.Visible : ViewStates.Gone;
            _leftEngineConnectInstructions.Visibility = engine0Active ? ViewStates.Visible : ViewStates.Gone;
            _rightEngineConnectInstructions.Visibility = engine1Active ? ViewStates.Visible : ViewStates.Gone;
            
            // Reattaches the handlers that were removed at the top, so user toggles raise events
            // again.
            EnableEventHandlersEngineSwitch();
        }

        private void EnableEventHandlersEngineSwitch()
        {
            _leftEngineToggle.CheckedChange += RaiseToggleLeftEngine;
            _rightEngineToggle.CheckedChange += RaiseToggleRightEngine;
        }

        private void DisableEventHandlersEngineSwitch()
        {
            // Removing a delegate that was never added is a no-op in C#, so this is harmless on
            // the first SetActiveEngines call.
            _leftEngineToggle.CheckedChange -= RaiseToggleLeftEngine;
            _rightEngineToggle.CheckedChange -= RaiseToggleRightEngine;
        }

        /// <summary>
        /// Shows the fiber and switch only for the physical ports present in the list. Instructions
        /// and labels are left as they are.
        /// </summary>
        public void ShowAvailableEngines(IList<OLTSEngine> availableEngines)
        {
            // The list is copied with ToList to use List.Exists. A null list would fail here.
            var leftEngineExists = availableEngines.ToList().Exists(engine => engine.Port == PhysicalPorts.Left);
            var rightEngineExists = availableEngines.ToList().Exists(engine => engine.Port == PhysicalPorts.Right);

            _engine0FiberView.Visibility = leftEngineExists ? ViewStates.Visible : ViewStates.Gone;
            _engine1FiberView.Visibility = rightEngineExists ? ViewStates.Visible : ViewStates.Gone;
            _leftEngineToggle.Visibility = leftEngineExists ? ViewStates.Visible : ViewStates.Gone;
            _rightEngineToggle.Visibility = rightEngineExists ? ViewStates.Visible : ViewStates.Gone;
            
            SetRogueImage(availableEngines);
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
        /// Hides every per-engine view and shows the image for a null engine list.
        /// </summary>
        public void ShowNoHardwareState()
        {
            _engine0FiberView.Visibility = ViewStates.Gone;
            _engine1FiberView.Visibility = ViewStates.Gone;
            _engine0Label.Visibility = ViewStates.Gone;
            _engine1Label.Visibility = ViewStates.Gone;

            _leftEngineToggle.Visibility = ViewStates.Gone;
            _rightEngineToggle.Visibility = ViewStates.Gone;
            
            _rightEngineConnectInstructions.Visibility = ViewStates.Gone;
            _leftEngineConnectInstructions.Visibility = ViewStates.Gone;
            
            // Null is passed on purpose. GetRogueResourceId is an extension method, so it is still
            // invoked on a null list.
            SetRogueImage(null);
        }

        public void SetRogueImage(IList<OLTSEngine> currentOLTSEngines)
        {
            // The drawable's managed wrapper is disposed by the using declaration when the method
            // returns, after the image view has taken it.
            var rogueImage = currentOLTSEngines.GetRogueResourceId();
            using Drawable drawable = ContextCompat.GetDrawable(Context, rogueImage);
            _rogueImage.SetImageDrawable(drawable);
        }
    
        /// <summary>
        /// Disables the toggled switch before notifying the listener, so the user can't toggle it
        /// again until it is re-enabled.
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

        private FiberView GetFiberImageForEngine(int engine)
        {
            switch (engine)
            {
                case 0:
                    return _engine0FiberView;
                case 1:
                    return _engine1FiberView;
                default:
                    return null;
            }
        }
    }
}
