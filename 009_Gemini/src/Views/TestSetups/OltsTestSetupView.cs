/*
 * Builds the OLTS test setup form: description, direction, test method and loop size, plus a loss
 * limit and an ORL limit, each paired with a run checkbox. Each limit spinner starts with a title
 * placeholder at position 0. Event handlers keep each checkbox and its spinner in step: picking a
 * real limit checks the box, and unchecking the box resets the spinner to the placeholder.
 * InitValues fills the lists after construction, and PopulateTestSetup copies the choices into a
 * TestSetup. RemoveEventHandlers detaches the four handlers that BindFields attaches.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Android;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Views.ViewHelpers;
using Java.Lang;

namespace Gemini.Views.TestSetups
{
	public class OltsTestSetupView : LinearLayout, ITestSetupView
	{
		EditText _description;
		Spinner _direction;
		Spinner _testMethod;
		EditText _loopSize;
		CheckBox _runOrl;
		protected Spinner _orlLimitSpinner;
		public Spinner LimitDropdown { get; set; }
		protected CheckBox _runlossTestCheckBox;
		ArrayAdapter _limitDropdownAdapter;
		ArrayAdapter _orlLimitAdapter;
		/// <summary>
		/// The ORL row, which ShowHideOrlView shows only for single-mode fiber.
		/// </summary>
		protected View _orlViews;

		public OltsTestSetupView(Context context) : base(context)
		{
			Initialize(context);
		}

		public OltsTestSetupView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		public OltsTestSetupView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		protected virtual View Initialize(Context context)
		{
			var view = LayoutInflater.From(context).Inflate(Resource.Layout.OltsTestSetup, this, true);

			BindFields(view);

			return view;
		}

		/// <summary>
		/// Expects BindFields to have run. Reloads both limit lists, replaces the test method list
		/// with testMethods as given, and resets the loss checkbox to unchecked but clickable.
		/// </summary>
		public virtual void InitValues(FiberMode fiberMode, IList<Limit> oltsLimits, IList<Limit> orlLimits, IList<TestMethod> testMethods)
		{
			ShowHideOrlView(fiberMode);
			RefreshLimitDropdownWith(oltsLimits);
			FillOrlLimitsDropDown(orlLimits);
			FillTestMethodsDropDown(testMethods);

			_runlossTestCheckBox.Checked = false;
			_runlossTestCheckBox.Clickable = true;
		}

		private void FillTestMethodsDropDown(IList<TestMethod> testMethods)
		{
			// Unlike the adapter built in BindFields, this list is not filtered, so ORL stays in
			// it if testMethods contains it.
			var methodsAdapter = new ArrayAdapter(Context, Resource.Layout.DropDownListItem, SpinnerContentWrapper<TestMethod>.Wrap(new List<TestMethod>(testMethods)));
			_testMethod.Adapter = methodsAdapter;
			methodsAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
		}

		void BindFields(View view)
		{
			var directionAdapter = new ArrayAdapter(Context, Resource.Layout.DropDownListItem, SpinnerContentWrapper<Direction>.Wrap(Direction.Values));
			// Starting list of test methods with ORL removed; InitValues later replaces it.
			var filteredTestMethods = TestMethod.Values.ToList();
			filteredTestMethods.Remove(TestMethod.ORL);
			var filteredTestMethodsAdapter = new ArrayAdapter(Context, Resource.Layout.DropDownListItem, SpinnerContentWrapper<TestMethod>.Wrap(filteredTestMethods));
			_orlLimitAdapter = new ArrayAdapter(Context, Resource.Layout.DropDownListItem);
			_limitDropdownAdapter = new ArrayAdapter(Context, Resource.Layout.DropDownListItem);

			_orlViews = view.FindViewById<View>(Resource.Id.RowORL);

			_description = view.FindViewById<EditText>(Resource.Id.description);
			_direction = view.FindViewById<Spinner>(Resource.Id.direction);
			_testMethod = view.FindViewById<Spinner>(Resource.Id.testMethod);
			_loopSize = view.FindViewById<EditText>(Resource.Id.loopSize);
			LimitDropdown = view.FindViewById<Spinner>(Resource.Id.line_dropdown);
			_runOrl = view.FindViewById<CheckBox>(Resource.Id.runOrlCheckBox);
			_orlLimitSpinner = view.FindViewById<Spinner>(Resource.Id.orl_limit_spinner);
			_runlossTestCheckBox = view.FindViewById<CheckBox>(Resource.Id.runLossTestCheckBox);

			_testMethod.Adapter = filteredTestMethodsAdapter;
			_direction.Adapter = directionAdapter;
			_orlLimitSpinner.Adapter = _orlLimitAdapter;
			LimitDropdown.Adapter = _limitDropdownAdapter;

			// These four subscriptions are undone by RemoveEventHandlers.
			_orlLimitSpinner.ItemSelected += OnLimitSelected;
			_runOrl.CheckedChange += OnRunOrlCheckedChanged;

			LimitDropdown.ItemSelected += OnLossLimitSelected;
			_runlossTestCheckBox.CheckedChange += OnRunLossCheckedChanged;

			_direction.SetSelection(0);
			_testMethod.SetSelection(0);
			directionAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			filteredTestMethodsAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_limitDropdownAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_orlLimitAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
		}

		void OnLimitSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Position 0 is the title placeholder, so any real ORL limit checks Run ORL and the
			// placeholder unchecks it.
			_runOrl.Checked = e.Position != 0;
		}

		void RefreshLimitDropdownWith(IEnumerable<Limit> list)
		{
			_limitDropdownAdapter.Clear();
			// The placeholder is a Java string because the non-generic adapter holds Java objects;
			// the wrapped limits after it display through their ToString.
			_limitDropdownAdapter.Add(new String(Resources.GetString(Resource.String.adp_limit_title)));

			// Limits are sorted by Name, so the adapter order can differ from the input; each
			// limit's position is one past its sorted index.
			var limitList = list.OrderBy(_ => _.Name);
			_limitDropdownAdapter.AddAll(SpinnerContentWrapper<Limit>.Wrap(limitList.ToList()));
			LimitDropdown.SetSelection(0);

			_limitDropdownAdapter.NotifyDataSetChanged();
		}

		protected void FillOrlLimitsDropDown(IEnumerable<Limit> limits)
		{
			_orlLimitAdapter.Clear();
			_orlLimitAdapter.Add(new String(Resources.GetString(Resource.String.adp_limit_title)));

			var orlLimitList = limits.OrderBy(_ => _.Name);
			_orlLimitAdapter.AddAll(SpinnerContentWrapper<Limit>.Wrap(orlLimitList.ToList()));
			_orlLimitSpinner.SetSelection(0);
			_orlLimitAdapter.NotifyDataSetChanged();
		}

		public virtual bool IsValid()
		{
			return true;
		}

		public virtual void PopulateTestSetup(TestSetup testSetup)
		{
			var description = _description.Text;
			var direction = SpinnerContentWrapper<Direction>.Unwrap(_direction.SelectedItem);
			var testMethod = SpinnerContentWrapper<TestMethod>.Unwrap(_testMethod.SelectedItem);
			string loopSizeInput = _loopSize.Text;
			Limit selectedLimit;

			testSetup.Description = description;
			testSetup.Direction = direction;
			testSetup.TestMethod = testMethod;

			// If neither box is checked, RunOLTSTest is forced on and RunORLTest keeps whatever
			// value testSetup already held.
			if(ValidateLimitSelection()) // when one of the checkboxes are selected
			{
				testSetup.RunORLTest = _runOrl.Checked;
				testSetup.RunOLTSTest = _runlossTestCheckBox.Checked;
			}
			else // if both checkboxes are unselected, run just the loss test
			{
				testSetup.RunOLTSTest = true;
			}

			// ArrayAdapter item ids equal positions, so an id above 0 means a real limit rather
			// than the placeholder; otherwise LimitId is left unchanged.
			if(LimitDropdown.SelectedItemId > 0)
			{
				selectedLimit = SpinnerContentWrapper<Limit>.Unwrap(LimitDropdown.SelectedItem);
				testSetup.LimitId = selectedLimit.Id;
			}

			if(!string.IsNullOrEmpty(loopSizeInput))
			{
				// long.Parse throws FormatException for non-numeric text and OverflowException for
				// values beyond the range of long.
				testSetup.LoopSize = long.Parse(loopSizeInput);
			}

			// The ORL limit is copied only when RunORLTest is true and a real limit is selected.
			if(testSetup.RunORLTest && _orlLimitSpinner.SelectedItemId > 0)
			{
				Limit orlLimit = SpinnerContentWrapper<Limit>.Unwrap(_orlLimitSpinner.SelectedItem);
				testSetup.OrlLimitId = orlLimit.Id;
			}
		}

		protected void ShowHideOrlView(FiberMode fiberMode)
		{
			_orlViews.Visibility = fiberMode.Equals(FiberMode.SINGLEMODE) ? ViewStates.Visible : ViewStates.Gone;
		}

		public bool ValidateLimitSelection()
		{
			// True if either test is chosen; PopulateTestSetup uses this to decide whether to copy
			// both checkboxes.
			return _runOrl.Checked || _runlossTestCheckBox.Checked;
		}

		public virtual bool ValidateLimitSet()
		{
			// True when at least one of the two spinners is past its placeholder.
			return LimitDropdown.SelectedItemId > 0 || _orlLimitSpinner.SelectedItemId > 0;
		}

		protected virtual void OnRunOrlCheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if(!_runOrl.Checked)
			{
				// Unchecking Run ORL drops the ORL spinner back to the placeholder, so no limit
				// stays selected for a test that won't run.
				_orlLimitSpinner.SetSelection(0);
			}
		}

		protected virtual void OnRunLossCheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			if(!_runlossTestCheckBox.Checked)
			{
				// Same rule for the loss test: unchecking the box returns the loss limit to the
				// placeholder.
				LimitDropdown.SetSelection(0);
			}
		}

		void OnLossLimitSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Selecting a real loss limit checks Run loss; selecting the placeholder unchecks it.
			_runlossTestCheckBox.Checked = e.Position != 0;
		}

		public void RemoveEventHandlers()
		{
			_orlLimitSpinner.ItemSelected -= OnLimitSelected;
			_runOrl.CheckedChange -= OnRunOrlCheckedChanged;

			LimitDropdown.ItemSelected -= OnLossLimitSelected;
			_runlossTestCheckBox.CheckedChange -= OnRunLossCheckedChanged;
		}
	}
}
