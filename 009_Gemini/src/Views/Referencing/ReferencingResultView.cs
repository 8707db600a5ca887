/*
 * Shows the outcome of a referencing run: each constructor inflates a layout with a result card
 * and two buttons, the buttons call the hosting activity to restart or close, and SetRefData hands
 * reference data to the card.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Activities;
using Gemini.Shared;
using System;

namespace Gemini.Views.Referencing
{
    public class ReferencingResultView : RelativeLayout
    {
        private ReferencingResultCardView _resultCard;

        /// <summary>
        /// Null when the context is not a ReferencingActivity, so the button handlers need such a
        /// host.
        /// </summary>
        private ReferencingActivity ReferencingActivity => Context as ReferencingActivity;

        public ReferencingResultView (Context context) : base(context)
        {
            Initialize();
        }

        public ReferencingResultView (Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReferencingResultView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Inflating into this view first lets the FindViewById lookups below find the card and
            // buttons.
            LayoutInflater.From(Context).Inflate(Resource.Layout.referencing_result_layout, this, true);
            _resultCard = FindViewById<ReferencingResultCardView>(Resource.Id.result_card);
            var reReferenceButton = FindViewById<Button>(Resource.Id.reReferenceButton);
            var doneButton = FindViewById<Button>(Resource.Id.doneButton);
            // Passes this view to Restart and awaits it inside the click handler.
            reReferenceButton.Click += async (a, b) => await ReferencingActivity.Restart(this);
            doneButton.Click += (a, b) => ReferencingActivity.Close();
        }

        public void SetRefData(OltsReferenceData refData)
        {
            _resultCard.ShowFinalResult(refData);
        }
    }
}
