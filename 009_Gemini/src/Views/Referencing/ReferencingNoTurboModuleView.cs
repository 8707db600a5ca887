/*
 * Shows the referencing screen's no-turbo-module message by inflating its layout into this view,
 * whose done button closes the hosting ReferencingActivity.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Gemini.Activities;
using GalaSoft.MvvmLight.Messaging;
using Android.Views;

namespace Gemini.Views.Referencing
{
	public class ReferencingNoTurboModuleView : RelativeLayout
	{
		Button _doneBtn;
        /// <summary>
        /// The as cast yields null when the view is hosted by any other context, so the done button
        /// only closes a ReferencingActivity.
        /// </summary>
        ReferencingActivity ReferencingActivity => Context as ReferencingActivity;

        public ReferencingNoTurboModuleView(Context context) : base(context)
		{
			Initialize();
		}

		public ReferencingNoTurboModuleView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ReferencingNoTurboModuleView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize();
		}

		/// <summary>
		/// All three constructors run this, so the layout and button handler are set up however the
		/// view is created.
		/// </summary>
		private void Initialize()
		{
			LayoutInflater.FromContext(Context).Inflate(Resource.Layout.referencing_no_turbo_module, this, true);
            
            _doneBtn = FindViewById<Button>(Resource.Id.btn_done);
            _doneBtn.Click += (sender, e) => { ReferencingActivity.Close(); };

        }
    }
}
