using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Result = Gemini.Models.Result;
using Android.Graphics.Drawables;
using Gemini.Models.Constants;
using LANLADOR.Foundation.Common;
using Android.Animation;
using Android.Views.Animations;
using Gemini.Views.ViewHelpers;

namespace Gemini.Views.TestResult
{
	/// <summary>
	/// A view that has MPO and OLTS Engine design graphics
	/// </summary>
	public class MpoOltsEngineGraphicView : RelativeLayout
	{
		/// <summary>
		/// Fiber Connected Bottom in PX
		/// </summary>
		private int FiberConnectedBottomPx; 

		/// <summary>
		/// Fiber Connected Top in PX
		/// </summary>
		private int FiberConnectedTopPx;

		/// <summary>
		/// Fiber Disconnected Top in PX
		/// </summary>
		private int FiberDisconnectedTopPx;

		/// <summary>
		/// Holds whichever card is currently attached to _parentCard; DestroyAndCreateNewResultCard
		/// replaces it, so other references to the old card go stale.
		/// </summary>
		private OltsTestResultCardView _resultCardView;
		private ImageView _fiber;
		private ImageView _rogueMpoUnit;
		private AnimatorSet _animator;
		private RelativeLayout _parentCard;
		/// <summary>
		/// Property name handed to ObjectAnimator, which animates it on _fiberProxy by name, so it
		/// must match a settable member there.
		/// </summary>
		private const string PROPERTY_TO_ANIMATE = "TopMargin";
		/// <summary>
		/// Duration in milliseconds, applied to the whole AnimatorSet, so each child animation in
		/// the disconnected sequence also runs this long.
		/// </summary>
		private const int ANIM_DURATION = 1000;

		private ViewMarginProxy _fiberProxy;

		private bool _isDisposed = false; //To dectect redundant calls to Dispose

		/// <summary>
		/// Destroys and Re-creates the ResultCardView
		/// </summary>
		public void DestroyAndCreateNewResultCard()
		{
			// Nothing is rebuilt when the card was never found or the view has been disposed,
			// since both leave _resultCardView null.
			if (_resultCardView != null)
			{
				_parentCard.RemoveView(_resultCardView);
				// The new card is created in code, not inflated, so it takes default layout
				// parameters rather than those from the layout file.
				_resultCardView = new OltsTestResultCardView(Context); ;

				_parentCard.AddView(_resultCardView);
			}
		}

		/// <summary>
		/// Used by the runtime when wrapping an existing Java object; Initialize is skipped here,
		/// so every field stays null.
		/// </summary>
		public MpoOltsEngineGraphicView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public MpoOltsEngineGraphicView(Context context) : base(context) { Initialize(context); }
		public MpoOltsEngineGraphicView(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }
		public MpoOltsEngineGraphicView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

		private void Initialize(Context context)
		{
			var inflater = LayoutInflater.From(context);
			inflater.Inflate(Resource.Layout.MpoOltsEnginedGraphicView, this, true);

			_resultCardView = FindViewById<OltsTestResultCardView>(Resource.Id.MpoOltsEngineResultCardView);
			_fiber = FindViewById<ImageView>(Resource.Id.OltsEngineFiberImageView);
			_rogueMpoUnit = FindViewById<ImageView>(Resource.Id.OltsEngineMpoUnitImageView);
			_parentCard = FindViewById<RelativeLayout>(Resource.Id.MpoOltsEngineResultCardViewContainer);

			// Must run before Show, which reads these pixel positions as animation start and end
			// points.
			GetAnimationValuesInPixel(context);

			try
			{
				// If creating the proxy fails, the error is only logged and _fiberProxy stays null
				// for later calls to Show.
				_fiberProxy = new ViewMarginProxy(_fiber);
			}
			catch(Exception ex)
			{ 
				Logger.GetLogger().Log("Error trying to create a ViewMarginProxy={0}", ex);
			}
		}

		private void GetAnimationValuesInPixel(Context context)
		{
			FiberConnectedBottomPx = context.Resources.GetDimensionPixelSize(Resource.Dimension.FiberConnectedBottomPx); ;
			FiberConnectedTopPx = context.Resources.GetDimensionPixelSize(Resource.Dimension.FiberConnectedTopPx);
			FiberDisconnectedTopPx = context.Resources.GetDimensionPixelSize(Resource.Dimension.FiberDisconnectedTopPx);
		}

		/// <summary>
		/// Show the OLTS Drawables if the OLTS is in md or or the MPO test if its in mm
		/// </summary>
		/// <param name="hardwareFamily">Hardware family to be displayed</param>
		public void ShowDrawables(HardwareFamily hardwareFamily)
		{
			// Since we have an animation running, we need to cancel the imageView and reset the images
			_rogueMpoUnit.SetImageDrawable(null);
			_fiber.SetImageDrawable(null);

			var jumperDrawable = Utils.GetJumperDrawable(hardwareFamily);

			// The image view is set from the drawable before the using block disposes the managed
			// wrapper.
			using (var bitmapDrawable = Context.Resources.GetDrawable(jumperDrawable))
			{
				_rogueMpoUnit.SetImageDrawable(bitmapDrawable);
			}

			using (var fiberBottomDrawableId = Context.Resources.GetDrawable(Utils.GetFiberDrawable(hardwareFamily?.FiberMode)))
			{
				_fiber.SetImageDrawable(fiberBottomDrawableId);
			}
		}

        /// <summary>
        /// Show the MPO Drawables depending on HardwareFamily and Fiber Types 
        /// </summary>
        /// <param name="fiberType">Fiber Type</param>
        /// <param name="useDrawableOnRightPort">A flag to determine if Drawable Image is to placed on SM left or right port</param>
        public void ShowDrawables(FiberType fiberType, bool useDrawableOnRightPort = false)
        {
            // Clears both images before loading the new ones, matching the other ShowDrawables
            // overload.
            _rogueMpoUnit.SetImageDrawable(null);
            _fiber.SetImageDrawable(null);

            var jumperDrawable = Utils.SetJumperDrawable(fiberType, useDrawableOnRightPort);

            using (var bitmapDrawable = Context.Resources.GetDrawable(jumperDrawable))
            {
                _rogueMpoUnit.SetImageDrawable(bitmapDrawable);
            }

            using (var fiberBottomDrawableId = Context.Resources.GetDrawable(Utils.SetFiberDrawable(fiberType)))
            {
                _fiber.SetImageDrawable(fiberBottomDrawableId);
            }
        }

        /// <summary>
        /// Dispose the drawables and print the memory usage
        /// </summary>
        private void ResetDrawables()
		{
			_rogueMpoUnit.Drawable.Dispose();
			_fiber.Drawable.Dispose();

			// Diagnostic output only; the value comes from the managed heap.
			System.Console.WriteLine("MEMORY USAGE {0:N}", GC.GetTotalMemory(false)); 
		}

		/// <summary>
		/// Updates the ResultCardView progress
		/// </summary>
		public bool UpdateProgress(FiberGroup fiberGroup, Result result, Limit limit, bool connected)
		{
			// Passes null as the last argument to the card's Show.
			return _resultCardView.Show(fiberGroup, result, limit, connected, null);
		}

		/// <summary>
		/// Resets the result card.....
		/// </summary>
		public void Reset()
		{
			_resultCardView.Reset();
		}

		/// <summary>
		/// Convert a value in px to dp
		/// </summary>
		/// <param name="valueInpx">value in px</param>
		/// <returns></returns>
		private int PxToDp(int valueInpx)
		{
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip,
				valueInpx, Resources.DisplayMetrics);
		}

		/// <summary>
		/// Show the OLTS Animation with the result connected or disconnected
		/// </summary>
		/// <param name="isFiberConnected"></param>
		public void Show(bool isFiberConnected)
		{
			DisposeAnimator();

			// Both states start at the connected-bottom position; only the end position depends on
			// the connection state.
			int start = FiberConnectedBottomPx;
			int end = isFiberConnected ? FiberConnectedTopPx : FiberDisconnectedTopPx;

			ObjectAnimator animation1 = ObjectAnimator.OfInt(_fiberProxy, PROPERTY_TO_ANIMATE, start, end);
			ObjectAnimator animation2 = ObjectAnimator.OfInt(_fiberProxy, PROPERTY_TO_ANIMATE, end, start);

			_animator = new AnimatorSet();
			// Cached for OnAnimationEnd, which chooses between pausing and restarting from this
			// flag.
			_isFiberConnected = isFiberConnected;

			if (isFiberConnected)
			{
				_animator.Play(animation1);
			}
			else
			{
				// Disconnected runs down and back again; OnAnimationEnd then restarts it, so the
				// fiber keeps bouncing until the animator is disposed.
				_animator.PlaySequentially(animation1, animation2);
			}

			_animator.SetDuration(ANIM_DURATION);
			_animator.Start();

			// When the animator is connected, then we need to pause the animation
			_animator.AnimationEnd += OnAnimationEnd;
		}

		private void OnAnimationEnd(object sender, EventArgs e)
		{
			// Connected: the single animation stays paused at its end position. Disconnected: the
			// sequence is restarted so it loops.
			if (_isFiberConnected)
			{
				_animator.Pause();
			}
			else
			{
				_animator.Start();
			}
		}

		/// <summary>
		/// Disposes and Clean the animator
		/// </summary>
		private void DisposeAnimator()
		{
			if (_animator == null) return;

			// Listeners are removed and the handler detached before the animator is dropped, so
			// cancelling or a late end event cannot restart an animator that is no longer used.
			_animator.RemoveAllListeners();
			_animator.Cancel();
			_animator.AnimationEnd -= OnAnimationEnd;
			_animator = null;
		}

		/// <summary>
		/// Dispose this view..
		/// </summary>
		/// <param name="disposing">True if its disposing</param>
		protected override void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (_isDisposed)
				return;

			// Set first so a repeated or re-entrant Dispose returns at the guard above.
			_isDisposed = true;

			if (disposing)
			{
				// Dispose managed resources.
				try
				{
					//Free up the animation related objects
					DisposeAnimator();

					//Remove the Rogue and MPO Images.
					_rogueMpoUnit = null; 
                    
					_resultCardView = null;
					_parentCard = null;
					_fiber = null;
					_fiberProxy = null;

					Logger.GetLogger().Log("MpoOltsEngieGraphicView Successfully disposed..");
				}
				catch (Exception ex)
				{
					Logger.GetLogger().Log("Error disposing the MpoOltsEngieGraphicView {0}", ex.Message);
				}
			}

            // Runs even when disposing is false, before base.Dispose.
            GC.SuppressFinalize(this);
			// Call base class implementation.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Written only by Show and read in OnAnimationEnd.
		/// </summary>
		bool _isFiberConnected; //caching for performances reason
	}

}
