/*
 * Drives a certification test setup screen built on the base OLTS setup view. It shows the
 * certification limit panel instead of the simple one and fills two spinners: loss limits for the
 * current fiber mode, and test methods. Initialize binds the spinners, so it must run before
 * InitValues fills them. PopulateTestSetup later unwraps the selected items back into a TestSetup.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Views.ViewHelpers;

namespace Gemini.Views.TestSetups
{
    public class CertTestSetupView : OltsTestSetupView
    {
        /// <summary>
        /// Holds wrapped Limit items for the current fiber mode, sorted by name, in the same order
        /// as the list used to find the default index.
        /// </summary>
        private Spinner _limit;

        /// <summary>
        /// Compared exactly against Limit.Name to preselect a default; if no limit has this name,
        /// the first entry is selected instead.
        /// </summary>
        private const string SM_DEFAULT_LIMIT = "TIA-568.3-D IN/OUT (OS1)";
        private const string MM_DEFAULT_LIMIT = "TIA-568.3-D (Multimode)";
        private Spinner _testMethod;

        public CertTestSetupView(Context context) : base(context)
        {
        }

        public CertTestSetupView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CertTestSetupView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override View Initialize(Context context)
        {
            var view = base.Initialize(context);
            // Binding has to happen here, before InitValues runs, because InitValues and
            // PopulateTestSetup both use the two spinners.
            BindFields(view);
            view.FindViewById<View>(Resource.Id.cert_limit_setup_container).Visibility = ViewStates.Visible;
            view.FindViewById<View>(Resource.Id.simple_limit_setup_container).Visibility = ViewStates.Gone;
            return view;
        }

        public override void InitValues(FiberMode fiberMode, IList<Limit> oltsLimits, IList<Limit> orlLimits, IList<TestMethod> testMethods)
        {
            ShowHideOrlView(fiberMode);

            // Keeps only limits of the given fiber mode and leaves out ORL loss-threshold limits;
            // ORL limits come in through the separate orlLimits list.
            var limits = oltsLimits
                .Where(limit => limit.FiberType.Mode == fiberMode && !limit.IsLossThresholdOrl())
                .OrderBy(l => l.Name)
                .ToList();

            var wrappedLimits = SpinnerContentWrapper<Limit>.Wrap(limits);

            var limitAdapter = new ArrayAdapter(Context, Resource.Layout.spinner_default, wrappedLimits);
            limitAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _limit.Adapter = limitAdapter;

            // A singlemode id picks the singlemode default name; any other mode falls back to the
            // multimode name.
            var matchLimitName = fiberMode.Id == FiberMode.SINGLEMODE.Id ? SM_DEFAULT_LIMIT : MM_DEFAULT_LIMIT;
            var limitIndex = limits.FindIndex(lim => { return lim.Name == matchLimitName; });
            // FindIndex returns -1 when no name matches, so position 0 is used; for example, a
            // missing default selects the alphabetically first limit.
            _limit.SetSelection(limitIndex < 0 ? 0 : limitIndex);

            FillTestMethodsDropDown(testMethods);
            // The loss test is forced on and locked so the user can't untick it in this mode.
            _runlossTestCheckBox.Checked = true;
            _runlossTestCheckBox.Clickable = false;

            FillOrlLimitsDropDown(orlLimits);
        }

        private void FillTestMethodsDropDown(IList<TestMethod> testMethods)
        {
            var adapter = new ArrayAdapter(Context, Resource.Layout.spinner_default,
                SpinnerContentWrapper<TestMethod>.Wrap(new List<TestMethod>(testMethods)));
            _testMethod.Adapter = adapter;
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
        }

        private void BindFields(View view)
        {
            _limit = view.FindViewById<Spinner>(Resource.Id.Cert_LimitSpinner);
            _testMethod = view.FindViewById<Spinner>(Resource.Id.Cert_TestMethodSpinner);
        }

        public override void PopulateTestSetup(TestSetup testSetup)
        {
            base.PopulateTestSetup(testSetup);
            var selectedLimit = SpinnerContentWrapper<Limit>.Unwrap(_limit.SelectedItem);
            // Writes the chosen limit and test method into the saved setup after the base fields
            // are filled.
            testSetup.LimitId = selectedLimit.Id;
            testSetup.TestMethod = SpinnerContentWrapper<TestMethod>.Unwrap(_testMethod.SelectedItem);
        }

        public override bool ValidateLimitSet()
        {
            return true; // always valid since we selected a limit
        }
    }
}
