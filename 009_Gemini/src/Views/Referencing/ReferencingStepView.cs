/*
 * Drives one guided referencing step screen, made of an instruction text and a video area, with
 * Retry and Next buttons routed to the hosting ReferencingActivity. Start records the engine and
 * referencing type and sets the step to 1, while NextStep advances the counter. Both then call
 * ShowStepContent. ShowStepContent builds a resource name from the type, engine, step and DCQ
 * flag, shows the string of that name as the instruction, and asks the activity to play the video
 * of the same name.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using Gemini.Activities;
using Gemini.Devices;
using Gemini.Olts;
using Gemini.Models.Constants;
using Math = System.Math;
using Android.Graphics.Drawables;
using static Xamarin.Forms.ScrollView;
using Environment = Android.OS.Environment;
using Java.IO;
using Android.Webkit;
using Android.Content.Res;
using Android.Media;
using Android.Support.V4.View;

namespace Gemini.Views.Referencing
{
	public class ReferencingStepView : RelativeLayout
	{
		private int                             _step;
		private FrameLayout						_videoPlaceholder;
		private TextView						_instructionText;
		private Button							_nextBtn;
		private RelativeLayout.LayoutParams		_defaultVideoLayoutParams;
		private RelativeLayout.LayoutParams		_adjustedVideoLayoutParams;

		protected internal int EngineNumber
		{ get; set; }

		protected internal int ReferencingTypeIndex
		{ get; set; }

		/// <summary>
		/// The setter is private, so only Start (which resets it to 1) and NextStep (which
		/// increments it) change it.
		/// </summary>
		public int Step
		{
			get { return _step; }
			private set { _step = value;}
		}

		public int TotalSteps
		{ get; set; }

		public bool IsDCQ { get; set; }

		private ReferencingActivity ReferencingActivity
		{
			get { return this.Context as ReferencingActivity; }
		}
		
		public ReferencingStepView(Context context) : base (context)
		{
			this.Initialize();
		}
		
		public ReferencingStepView(Context context, IAttributeSet attrs): base (context, attrs)
		{
			this.Initialize();
		}
		
		public ReferencingStepView(Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			this.Initialize();
		}
		
		private void Initialize()
		{
            LayoutInflater layoutInflater = LayoutInflater.From(this.Context);
			layoutInflater.Inflate (Resource.Layout.ReferencingStep, this, true);
			
			_videoPlaceholder = this.FindViewById<FrameLayout>(Resource.Id.referencingStepVideo);
			_instructionText = this.FindViewById<TextView>(Resource.Id.referencingStepInstructionText);

			Button retryButton = this.FindViewById<Button>(Resource.Id.referencingStepRetry);
            retryButton.Click += async (a, b) =>
				{
                    await this.ReferencingActivity.Restart(this);
				};
			
			_nextBtn = this.FindViewById<Button>(Resource.Id.referencingStepNext);
			// The handler passes the step number shown at click time.
			_nextBtn.Click += async (a, b) =>
				{
					await this.ReferencingActivity.NextStep(this.Step);
				};
		}
		
		public void Start(int engineNumber, int referencingTypeIndex)
		{
			this.ReferencingTypeIndex = referencingTypeIndex;
			this.EngineNumber = engineNumber;
			this.Step = 1;
			// The 320 x 380 dp size is converted to pixels; at density 2.0 this gives 640 x 760.
			int   width   = ConvertDpToPixels(320);
			int   height   = ConvertDpToPixels(380);
			_defaultVideoLayoutParams   = new RelativeLayout.LayoutParams(width, height);
			this.ShowStepContent();
		}

		private int ConvertDpToPixels(int dpValue)
		{
			// The result is rounded to the nearest pixel, e.g. 100 dp at density 1.5 gives 150.
			return (int)System.Math.Round(dpValue * this.Resources.DisplayMetrics.Density);
		}

		private int ConvertPixelsToDp(float pixelValue)
		{
			// The result is truncated, e.g. 151 px at density 1.5 gives 100.67 and then 100 dp.
			return (int)(pixelValue / this.Resources.DisplayMetrics.Density);
		}

		public void NextStep()
		{
			this.Step++;
			this.ShowStepContent();
		}
		
		private void ShowStepContent()
		{
			String packageName = this.ReferencingActivity.PackageName;

			int engineNumberForVideo = this.EngineNumber;
			// Using 0 makes every engine map to the same file name for these two methods.
			if (this.ReferencingActivity.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_SM_ONE_JUMPER || this.ReferencingActivity.ReferencingMethodInCurrentOperation == ReferencingMethod.SINGLE_ENGINE_MM_ONE_JUMPER) {
				//Engine number does not matter
				engineNumberForVideo = 0;
			}

			String videoOrNarrativeFileName = ReferencingActivity.CreateVideoOrNarrativeFileNameForReferencingType (this.ReferencingTypeIndex, engineNumberForVideo, this.Step, this.IsDCQ);
			String resourceValueGuessName = videoOrNarrativeFileName;
			try
			{
				string stepResult = string.Empty;
				// GetIdentifier returns 0 when no string of that name exists, and GetString(0)
				// then throws Resources.NotFoundException, which the catch below handles.
				int narrativeResourceId = this.Resources.GetIdentifier(resourceValueGuessName, "string", packageName);

				stepResult = this.Resources.GetString(narrativeResourceId);

				this._instructionText.Text = stepResult;

				// The video is loaded only after the text succeeds, so a missing string also skips
				// the video.
				this.ReferencingActivity.LoadVideoAndPlay(_videoPlaceholder, videoOrNarrativeFileName);
			}
			catch(Exception exception)
			{
				// Failures are only logged, and the instruction text is left as it was.
				LANLADOR.Foundation.Common.Logger.GetLogger().Log(string.Format("Package={0} videoResource={1} textResource={2} error={3}",packageName, videoOrNarrativeFileName, resourceValueGuessName,exception));
			}
		}
	}
}
