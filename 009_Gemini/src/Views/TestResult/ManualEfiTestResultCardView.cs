/*
 * Shows a single EFI measurement, passed in directly rather than taken from a Result, on a card
 * with its executed rule, main and overlay images and a pass/fail progress bar. Show does all of
 * its work inside RunOnUiThread. Both image setters go through ShowHideImage, which shows or hides
 * an image together with one shared waiting label. Unlike EfiTestResultCardView, it has no fiber
 * number or required rule.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Views.TestResult;
using System;

namespace Gemini.Views.TestResult
{
	public class ManualEfiTestResultCardView : RelativeLayout
	{
		ImageView _efiMainImage;
		ImageView _efiOverlayImage;
		ResultProgressBar _resultProgressBar;
		TextView _runRule;
		TextView _manualefiWaitingText;

		public ManualEfiTestResultCardView(Context context) : base(context)
		{
			Initialize(context);
		}

		public ManualEfiTestResultCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public ManualEfiTestResultCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		void Initialize(Context context)
		{
			LayoutInflater.From(context).Inflate(Resource.Layout.ManualEfiResult, this, true);

			_runRule = FindViewById<TextView>(Resource.Id.txtRule);
			_efiMainImage = FindViewById<ImageView>(Resource.Id.imgMainEfi);
			_efiOverlayImage = FindViewById<ImageView>(Resource.Id.imgOverlayEfi);
			_resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.efi_result_progressbar);
			_manualefiWaitingText = FindViewById<TextView>(Resource.Id.manualefi_texto_resultado);
		}

		public void Show(EfiMeasurement efiMeasurement)
		{
			((Activity) Context).RunOnUiThread(() =>
				{
					SetMainImage(efiMeasurement);
					SetOverlayImage(efiMeasurement);

					var executedRule = efiMeasurement == null ? EfiStandard.NONE : efiMeasurement.GetRule();
					// Uses the rule's Text rather than ToString; a null measurement shows the text
					// of EfiStandard.NONE.
					_runRule.Text = executedRule.Text;

					var isPassed = false;
					var isFailed = false;

					if(efiMeasurement != null)
					{
						// 'P' is a pass, 'N' is neither a pass nor a fail, and anything else is a
						// fail.
						isPassed = efiMeasurement.Passed == 'P';
						 isFailed = !isPassed && efiMeasurement.Passed != 'N';
					}

					// Passed gives (1, 0, 1), failed gives (0, 1, 1), and 'N' or a null
					// measurement gives (0, 0, 1).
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
		/// Because the overlay is set after the main image, the overlay's outcome decides the
		/// waiting label: a null overlay leaves the label visible even when the main image shows.
		/// </summary>
		private void ShowHideImage(ImageView imageView, Bitmap bitmap)
		{
			((Activity) Context).RunOnUiThread(() =>
			{
				if(bitmap != null)
				{
					imageView.SetImageBitmap(bitmap);
					imageView.Visibility = ViewStates.Visible;
					_manualefiWaitingText.Visibility = ViewStates.Invisible;
				}
				else
				{
					imageView.SetImageBitmap(null);
					imageView.Visibility = ViewStates.Invisible;
					_manualefiWaitingText.Visibility = ViewStates.Visible;
				}
			});
		}
	}
}
