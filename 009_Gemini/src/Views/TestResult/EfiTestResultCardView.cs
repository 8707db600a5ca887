/*
 * Renders one EFI measurement result as a card. Show picks the main or remote measurement from a
 * Result, then on the UI thread fills the fiber number, the executed and required rule texts, both
 * images and the pass/fail progress bar. Both image setters go through ShowHideImage, which
 * toggles its image and one shared waiting label, so the image set last decides that label.
 * Initialize must run before Show, since every field is bound from the inflated EfiResult layout.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Result = Gemini.Models.Result;
using Gemini.Models.Constants;
using Gemini.Views.TestResult;

namespace Gemini.Views.TestResult
{
	public class EfiTestResultCardView : RelativeLayout
	{
		ImageView _efiMainImage;
		ImageView _efiOverlayImage;
		TextView _fiberNumber;
		TextView _requiredRule;
		ResultProgressBar _resultProgressBar;
		TextView _runRule;
		TextView _efiWaitingText;

		public EfiTestResultCardView(Context context) : base(context)
		{
			Initialize(context);
		}

		public EfiTestResultCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public EfiTestResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		/// <summary>
		/// Holds the last Result passed to Show; Show reads Data through this property and Fiber
		/// from the argument, which are the same object.
		/// </summary>
		public Result Result { get; set; }

		void Initialize(Context context)
		{
			LayoutInflater.From(context).Inflate(Resource.Layout.EfiResult, this, true);

			_fiberNumber = FindViewById<TextView>(Resource.Id.fiber_number);
			_requiredRule = FindViewById<TextView>(Resource.Id.required_rule);
			_runRule = FindViewById<TextView>(Resource.Id.run_rule);
			_efiMainImage = FindViewById<ImageView>(Resource.Id.efi_main_image);
			_efiOverlayImage = FindViewById<ImageView>(Resource.Id.efi_overlay_image);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.efi_result_progressbar);
			_efiWaitingText = FindViewById<TextView>(Resource.Id.efi_texto_resultado);
		}

		public void Show(TestSetup testSetup, Result result, bool mainOrRemote)
		{
			Result = result;
			// True selects MainEfiMeasurement and false selects RemoteEfiMeasurement. Either may
			// be null, and each step below has a fallback for null: no images, the NONE rule, and
			// neither passed nor failed.
			var efiMeasurement = mainOrRemote ? Result.Data.MainEfiMeasurement : Result.Data.RemoteEfiMeasurement;

			((Activity) Context).RunOnUiThread(() =>
			{
				SetMainImage(efiMeasurement);
				SetOverlayImage(efiMeasurement);

				_fiberNumber.Text = result.Fiber.ToString();

				var executedRule = efiMeasurement == null ? EfiStandard.NONE : efiMeasurement.GetRule();
				_runRule.Text = executedRule.ToString();

				var requiredRule = testSetup == null ? EfiStandard.NONE : testSetup.EfiRule;
				_requiredRule.Text = requiredRule.ToString();

				var isPassed = false;
				var isFailed = false;

				if(efiMeasurement != null)
				{
					// 'P' means passed and 'N' leaves both flags false. Any other character counts
					// as failed, e.g. 'F' gives isPassed false and isFailed true.
					isPassed = efiMeasurement.Passed == 'P';
					 isFailed = !isPassed && efiMeasurement.Passed != 'N';
				}

				// Packs the two flags as 1 or 0, with a constant third value of 1; a null
				// measurement yields (0, 0, 1).
				var progressParameters = Tuple.Create(isPassed ? 1 : 0,
																				isFailed ? 1 : 0,
																				1);

				_resultProgressBar.AnimateProgress(progressParameters);
			});
		}

		private void SetMainImage(EfiMeasurement efiMeasurement)
		{
			var imageBitmap = efiMeasurement == null ? null : Utils.GetMainJpeg(efiMeasurement.MainJpeg);
			ShowHideImage(_efiMainImage, imageBitmap);
		}

		private void SetOverlayImage(EfiMeasurement efiMeasurement)
		{
			var imageBitmap = efiMeasurement == null ? null : Utils.GetOverlayGif(efiMeasurement.GifOverlay);
			ShowHideImage(_efiOverlayImage, imageBitmap);
		}

		/// <summary>
		/// Posts to the UI thread even when called from Show's UI-thread action, where
		/// Activity.RunOnUiThread runs it at once. Both images write the same waiting label, so
		/// with a main image but no overlay the label ends up visible.
		/// </summary>
		private void ShowHideImage(ImageView imageView, Bitmap bitmap)
		{
			((Activity) Context).RunOnUiThread(() =>
			{
				if(bitmap != null)
				{
					imageView.SetImageBitmap(bitmap);
					imageView.Visibility = ViewStates.Visible;
					_efiWaitingText.Visibility = ViewStates.Invisible;
				}
				else
				{
					imageView.SetImageBitmap(null);
					imageView.Visibility = ViewStates.Invisible;
					_efiWaitingText.Visibility = ViewStates.Visible;
				}
			});
		}
	}
}
