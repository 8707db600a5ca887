/*
 * Edits the EFI part of a test setup with three spinners: ends, standard and pair mode. Each
 * spinner is filled with that type's Values, wrapped by SpinnerContentWrapper for display, and
 * starts on its first entry. PopulateTestSetup unwraps the current selections and writes them onto
 * the given TestSetup. IsValid always returns true.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Views.ViewHelpers;

namespace Gemini.Views.TestSetups
{
    public class EfiTestSetupView : LinearLayout, ITestSetupView
    {
        public EfiTestSetupView(Context context) : base(context)
        {
            Initialize(context);
        }

        public EfiTestSetupView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public EfiTestSetupView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private Spinner _ends;
        private Spinner _standard;
        private Spinner _pairMode;

        private void Initialize(Context context)
        {
            // The layout is inflated into this view, and the returned root is used to look up the
            // spinners.
            var inflator = LayoutInflater.From(context);
            var view = inflator.Inflate(Resource.Layout.view_efi_test_setup, this, true);
            BindFields(view);
        }
        
        private void BindFields(View view)
        {
            // Items are wrapped so the spinner shows display text, while Unwrap recovers the typed
            // value in PopulateTestSetup.
            var endsAdapter = new ArrayAdapter(Context, Resource.Layout.view_efi_settings_spinner,
                SpinnerContentWrapper<EfiEnd>.Wrap(EfiEnd.Values));
            endsAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var standardAdapter = new ArrayAdapter(Context, Resource.Layout.view_efi_settings_spinner,
                SpinnerContentWrapper<EfiStandard>.Wrap(EfiStandard.Values));

            standardAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            var pairModeAdapter = new ArrayAdapter(Context, Resource.Layout.view_efi_settings_spinner,
                SpinnerContentWrapper<PairMode>.Wrap(PairMode.Values));

            pairModeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            _ends = view.FindViewById<Spinner>(Resource.Id.ends_spinner);
            _ends.Adapter = endsAdapter;
            // Selects the first entry, so SelectedItem has a value from the start.
            _ends.SetSelection(0);

            _standard = view.FindViewById<Spinner>(Resource.Id.standards_spinner);
            _standard.Adapter = standardAdapter;
            _standard.SetSelection(0);

            _pairMode = view.FindViewById<Spinner>(Resource.Id.pair_mode_spinner);
            _pairMode.Adapter = pairModeAdapter;
            _pairMode.SetSelection(0);
        }

        /// <summary>
        /// Returns true unconditionally. No spinner selection is checked.
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Copies the three selections onto the caller's TestSetup object, overwriting its EfiEnds,
        /// EfiRule and PairMode. The selected standard is stored in EfiRule.
        /// </summary>
        public void PopulateTestSetup(TestSetup testSetup)
        {
            var ends = SpinnerContentWrapper<EfiEnd>.Unwrap(_ends.SelectedItem);
            var standard = SpinnerContentWrapper<EfiStandard>.Unwrap(_standard.SelectedItem);
            var pairMode = SpinnerContentWrapper<PairMode>.Unwrap(_pairMode.SelectedItem);

            testSetup.EfiEnds = ends;
            testSetup.EfiRule = standard;
            testSetup.PairMode = pairMode;
        }
    }
}
