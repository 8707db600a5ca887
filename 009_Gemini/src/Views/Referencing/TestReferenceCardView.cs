/*
 * A card view that shows one referencing result: the referencing method, the fiber number and a
 * table of loss readings. Each of the three constructors runs Initialize, which inflates the
 * card's layout into itself, caches the child views in fields and sets fixed text sizes and a
 * title. Callers then fill it through Reset, ShowFinalResult or InitTable, and each of these
 * writes only to views cached during Initialize.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.Views.Referencing
{
    public class TestReferenceCardView : RelativeLayout
    {
        TextView _fiberNumber;
        ReferencingResultTable _lossReadings;

        ResultProgressBar _resultProgressBar;
        TextView _resultStep;

        View _resultStepSection;

        TextView _testMethod;

        public TestReferenceCardView(Context context) : base(context)
        {
            Initialize(context);
        }

        public TestReferenceCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public TestReferenceCardView(Context context, IAttributeSet attrs, int defStyle) : base(
            context, attrs, defStyle)
        {
            Initialize(context);
        }

        void Initialize(Context context)
        {
            // Passing this with attachToRoot true makes the inflated views children of the card,
            // so the FindViewById calls below search them and must run after this call.
            LayoutInflater.From(context)
                .Inflate(Resource.Layout.testReferenceCardView, this, true);

            FindViewById<LinearLayout>(Resource.Id.testReferenceCardVIew).SetBackgroundResource(Resource.Drawable.grey_border_top_bottom_bg);

            _resultStepSection = FindViewById(Resource.Id.testReferenceCardVIew_resultStepSection);
            _resultStep = FindViewById<TextView>(Resource.Id.testReferenceCardVIew_resultStep);
            _testMethod = FindViewById<TextView>(Resource.Id.testReferenceCardVIew_testMethod);
            _fiberNumber = FindViewById<TextView>(Resource.Id.testReferenceCardVIew_fiberNumberValue);
            _lossReadings = FindViewById<ReferencingResultTable>(Resource.Id.testReferenceCardVIew_trace);
            _resultProgressBar = FindViewById<ResultProgressBar>(Resource.Id.testReferenceCardVIew_resultProgress);

            var testMethodTitle = FindViewById<TextView>(Resource.Id.testReferenceCardVIew_testMethodValue);
            var fiberTitle = FindViewById<TextView>(Resource.Id.testReferenceCardVIew_fiberNumberTitle);

            // Sizes are in sp, so they follow the user's font scale setting.
            _testMethod.SetTextSize(ComplexUnitType.Sp, 15);
            _fiberNumber.SetTextSize(ComplexUnitType.Sp, 16);
            testMethodTitle.SetTextSize(ComplexUnitType.Sp, 15);
            fiberTitle.SetTextSize(ComplexUnitType.Sp, 16);

            fiberTitle.Text = Resources.GetString(Resource.String.referencing_fiberNumber);

            // Invisible hides the progress bar but keeps its space in the layout, unlike Gone.
            _resultProgressBar.Visibility = ViewStates.Invisible;
            // The loss table is set to show remote ORL before any data is passed to it.
            _lossReadings.ShowRemoteORL = true;
        }

        /// <summary>
        /// Reset changes only the method label; the fiber number and loss table keep whatever they
        /// showed before.
        /// </summary>
        public void Reset(ReferencingMethod referencingMethod)
        {
            SetReferencingMethod(referencingMethod);
        }

        /// <summary>
        /// The method label comes from refData rather than from a separate argument, so it always
        /// matches the losses shown.
        /// </summary>
        public void ShowFinalResult(OltsReferenceData refData, long fiber)
        {
            SetReferencingMethod(refData.ReferencingMethod);
            SetFiberNumber(fiber);
            Show(refData);
        }

        void Show(OltsReferenceData refData)
        {
            _lossReadings.Show(refData.GetLosses(), false);
        }

        void SetReferencingMethod(ReferencingMethod referencingMethod)
        {
            _testMethod.Text = referencingMethod.ToString();
        }

        void SetFiberNumber(long fiber)
        {
            _fiberNumber.Text = fiber.ToString();
        }

        /// <summary>
        /// The reference is handed to the table whole, with true, unlike Show, which passes only
        /// its losses with false.
        /// </summary>
        public void InitTable(OltsReferenceData reference)
        {
            this._lossReadings.ShowForOltsAndOrOrl(reference, true);
        }
    }
}
