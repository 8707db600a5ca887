/*
 * Inflates the TestSetupDetailsMainView layout and exposes its setup name, fiber type and test
 * mode text views as properties. Callers fill these texts directly after construction. Every
 * constructor runs Initialize, so the properties are set before any caller can reach them.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Gemini.Views.TestSetups
{
	public class TestSetupDetailsMainView : LinearLayout
	{
		public TextView SetupNameTextView{ get; set; }
		public TextView SetuptFiberTypeTextView { get; set; }
		public TextView SetupTestTypeTextView { get; set; }

		public TestSetupDetailsMainView(Context context) : base(context)
		{
			Initialize(context);
		}

		public TestSetupDetailsMainView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public TestSetupDetailsMainView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		public void Initialize(Context context)
		{
			LayoutInflater.From(context).Inflate(Resource.Layout.TestSetupDetailsMainView, this, true);
			SetupNameTextView = FindViewById<TextView>(Resource.Id.setup_name);
			SetuptFiberTypeTextView = FindViewById<TextView>(Resource.Id.fiber_type);
			SetupTestTypeTextView = FindViewById<TextView>(Resource.Id.test_mode);
		}
	}
}
