/*
 * Shows a fixed layout whose only wired control is a done button that closes the hosting
 * referencing activity.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Activities;

namespace Gemini.Views.Referencing
{
    public class ReferencingNoRogueView : RelativeLayout
    {
        #region Member variables
        private Button _doneBtn;

        /// <summary>
        /// Null if the context is not a ReferencingActivity; the click handler dereferences it.
        /// </summary>
        private ReferencingActivity ReferencingActivity => Context as ReferencingActivity;
        #endregion

        #region Constructor/Destructor
        public ReferencingNoRogueView(Context context) : base(context)
        {
            Initialize();
        }

        public ReferencingNoRogueView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReferencingNoRogueView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
        #endregion

        #region Private methods
        private void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.referencing_no_rogue_layout, this, true);
            _doneBtn = FindViewById<Button>(Resource.Id.referenceCompleteBtn);
            // Closing is left to the activity; this view keeps no state of its own.
            _doneBtn.Click += (sender, e) => { ReferencingActivity.Close(); };
        }
        #endregion
    }
}
