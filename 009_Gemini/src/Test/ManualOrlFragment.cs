/*
 * Shows a manual ORL test screen whose state comes from a ManualOrlViewModel through MVVM Light
 * bindings. OnCreateView inflates the layout, then each OnResume looks up the child views,
 * rebuilds all bindings and subscribes to engine selection; OnPause undoes the bindings and the
 * subscription. The view model drives the searching overlay, the testing and referencing dialogs,
 * the error toasts, the start/stop label and the engine list. A list adapter redraws each result
 * row with its wavelength and a return-loss value rounded to one decimal, or with a status text
 * when no valid value exists.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Adapters;
using Gemini.ExtensionMethods;
using Gemini.Olts;
using Gemini.ViewModels;
using Gemini.Views.ViewHelpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using SupportFragment = Android.Support.V4.App.Fragment;
using Android.Text;

namespace Gemini.Test
{
    public class ManualOrlFragment: SupportFragment
    {
        /// <summary>
        /// Tolerance for recognising the -1 return-loss value in UpdateResultsTemplate.
        /// </summary>
        private readonly double EPSILON = 0.001;
        /// <summary>
        /// Name of the button event that SetCommand hooks the start command to.
        /// </summary>
        private readonly string MVVM_LITE_CLICK_COMMAND = "Click";

        public ManualOrlFragment(ManualOrlViewModel model)
        {
            ViewModel = model;
            // Fades a row's value in from transparent over 100 ms and repeats once, so each
            // refresh visibly blinks.
            _animationBlink = new AlphaAnimation(0,1)
            {
                Duration = 100,
                RepeatCount = 1
            };
        }

        private RelativeLayout _searchLayout;
        private Button _startTestButton;
        private View _fragmentView;
        private List<Binding> _listBinding;
        public ManualOrlViewModel ViewModel { get; set; }
        private Spinner _engineSpinner;
        private OLTSEngineModeAdapter _engineModeAdapter;
        private ListView _resultsListView;      
        private ProgressDialog _testingDialog;
        private ScrollView _orlView;
        private Animation _animationBlink;
        /// <summary>
        /// Remembers which button instance already has StartTestCommand attached.
        /// </summary>
        private Button _commandBoundButton;

        public override void OnResume()
        {
            base.OnResume();
            // Views are looked up again on each resume, because _fragmentView may have been
            // re-inflated since the last one.
            SetViewReferences();
            BindToViewModel();
            // The view model is resumed only after the bindings exist, so its first property
            // changes reach the UI.
            ViewModel.OnResume();
            
            _engineSpinner.ItemSelected += EngineSelected;
        }


        public override void OnPause()
        {
            base.OnPause();
            ViewModel.OnPause();
            // Bindings are detached so the view model no longer updates views while the fragment
            // is paused.
            UnbindFromViewModel();

            if (_engineSpinner != null)
            {
                _engineSpinner.ItemSelected -= EngineSelected;
            }
        }

        private void BindToViewModel()
        {
            if (_listBinding != null)
            {
                // Detaches any earlier bindings first, so that a repeated call does not leave
                // duplicate handlers.
                UnbindFromViewModel();
            }               

            _listBinding = new List<Binding>
            {
                this.SetBinding(() => ViewModel.DisplaySearching, _searchLayout, () => _searchLayout.Visibility, BindingMode.TwoWay)
                    .ConvertSourceToTarget(Converters.BoolToVisibleConverter.Convert),

                this.SetBinding(() => ViewModel.DisplaySearching).WhenSourceChanges(() =>
                {
                    // The ORL view is shown exactly when the searching layout is hidden.
                    _orlView.Visibility = ViewModel.DisplaySearching ? ViewStates.Gone : ViewStates.Visible;
                }),

                this.SetBinding(() => ViewModel.ErrorMessage).WhenSourceChanges(OnErrorMessageReceived),
            };

            // The command stays attached to the button across pause and resume, so it is set once
            // per button instance.
            if (_commandBoundButton != _startTestButton)
            {
                _startTestButton.SetCommand(MVVM_LITE_CLICK_COMMAND, ViewModel.StartTestCommand);
                _commandBoundButton = _startTestButton;
            }

            _listBinding.Add(
                this.SetBinding(() => ViewModel.DisplayTestingDialog).WhenSourceChanges(() =>
                {
                    DisplayHideTestingDialog(ViewModel.DisplayTestingDialog);
                }));

            _listBinding.Add(
                this.SetBinding(() => ViewModel.DisplayReferencingDialog).WhenSourceChanges(() =>
                {
                    DisplayHideReferencingDialog(ViewModel.DisplayReferencingDialog);
                }));

            _listBinding.Add(
                this.SetBinding(() => ViewModel.IsStopped).WhenSourceChanges(OnRunningStateChanged));

            // The adapter calls UpdateResultsTemplate for each row, so rows follow changes in
            // ViewModel.Results.
            var listAdapter = ViewModel.Results.GetAdapter(UpdateResultsTemplate);

            _resultsListView.Adapter = listAdapter;
            _resultsListView.Divider = null;
            _resultsListView.DividerHeight = 0;

            // Tells the adapter whether both single-mode and multimode engines are present, and
            // the adapter keeps this as IsDCQ.
            bool hasBothSMAndMM = ViewModel.OLTSEngines.HasBothSMAndMM();

            _engineModeAdapter = new OLTSEngineModeAdapter(Activity, Resource.Layout.spinner_wrap_layout, SpinnerContentWrapper<OLTSEngine>.Wrap(ViewModel.OLTSEngines), hasBothSMAndMM);
            _engineModeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _engineSpinner.Adapter = _engineModeAdapter;

            // Starts on the first engine; the ItemSelected handler is attached after this method
            // returns in OnResume.
            _engineSpinner.SetSelection(0);

            _listBinding.Add(
                this.SetBinding(() => ViewModel.OLTSEngines, BindingMode.OneWay)
                    .WhenSourceChanges(() =>
                    {
                        // Refills the adapter on the UI thread with the current engines and
                        // recomputes IsDCQ from them.
                        Activity.RunOnUiThread(() =>
                        {
                            _engineModeAdapter.Clear();
                            _engineModeAdapter.IsDCQ = ViewModel.OLTSEngines.HasBothSMAndMM();
                            _engineModeAdapter.AddAll((ICollection)SpinnerContentWrapper<OLTSEngine>.Wrap(ViewModel.OLTSEngines));
                        });
                    }));

        }

        private void UnbindFromViewModel()
        {
            if (_listBinding == null)
            {
                return;
            }

            // Setting the list to null marks the fragment as unbound, so the next BindToViewModel
            // skips its unbind step.
            _listBinding.ForEach(b => b.Detach());
            _listBinding = null;
        }

        void EngineSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Passes the unwrapped engine of the current spinner selection to the view model.
            ViewModel.UpdateSelectedEngine(_engineSpinner.SelectedItemUnwrapped<OLTSEngine>());
        }

        void SetViewReferences()
        {
            // Needs _fragmentView from OnCreateView, which the Android lifecycle runs before
            // OnResume.
            _searchLayout = _fragmentView.FindViewById<RelativeLayout>(Resource.Id.searchLayout);
            _engineSpinner = _fragmentView.FindViewById<Spinner>(Resource.Id.spinner_engineType);
            _startTestButton = _fragmentView.FindViewById<Button>(Resource.Id.btn_start_stop);
            _resultsListView = _fragmentView.FindViewById<ListView>(Resource.Id.orl_resultsListView);
            _orlView = _fragmentView.FindViewById<ScrollView>(Resource.Id.orlView);
        }

        private void DisplayHideReferencingDialog(bool display)
        {
            // A false value does nothing, because the dialog closes itself through one of its two
            // buttons.
            if (display)
            {
                var builder = new Android.App.AlertDialog.Builder(base.Activity);
                builder.SetTitle(GetString(Resource.String.reference_title));
                builder.SetMessage(GetString(Resource.String.reference_message));
                builder.SetNegativeButton(GetString(Resource.String.reference_no), delegate
                {
                    ViewModel.ReferencingCanceled();
                });

                builder.SetPositiveButton(GetString(Resource.String.reference_ok), delegate
                {
                    ViewModel.ReferencingRequest();
                });

                // Not cancelable, so the dialog can only close through Cancel
                // (ReferencingCanceled) or OK (ReferencingRequest).
                builder.SetCancelable(false);
                builder.Show();
            }
        }

        private void DisplayHideTestingDialog(bool display)
        {
            if (display)
            {
                // Reuses an open dialog instead of stacking a second one when the flag is raised
                // again.
                if (this._testingDialog == null)
                {
                    this._testingDialog = new ProgressDialog(base.Activity);
                }

                this._testingDialog.SetTitle(GetString(Resource.String.testing_dialog_title));
                this._testingDialog.SetCancelable(false);
                this._testingDialog.SetMessage(GetString(Resource.String.testing_dialog_message));
                this._testingDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                this._testingDialog.Show();
            }
            else
            {
                // Hiding when no dialog exists is a no-op, which covers the initial false value of
                // the binding.
                if (_testingDialog == null)
                {
                    return;
                }
                this._testingDialog.Dismiss();
                // Cleared so the next display builds a fresh dialog.
                this._testingDialog = null;
            }
        }

        private View UpdateResultsTemplate(int index, ORLTestData data, View view)
        {
            View viewInstance = view;
            // A recycled row view is reused; only a null view is inflated from orl_list_item.
            if (view == null)
            {
                viewInstance = Activity.LayoutInflater.Inflate(Resource.Layout.orl_list_item, null);
            }

            string dBLabel = Context.GetString(Resource.String.dBLabel1);
            string nmLabel = Context.GetString(Resource.String.nmLabel);
            viewInstance.FindViewById<TextView>(Resource.Id.orl_nmTxt).Text = String.Format("{0} {1}", data.Wavelength, nmLabel);                       

            var orlTxt = viewInstance.FindViewById<TextView>(Resource.Id.orl_dbTxt);
            var currentValue = data.NormalizedReturnLoss;
            var oldText = orlTxt.Text;
            // A value within 0.001 of -1, a NaN or an infinity shows the enter-length status text
            // instead of a number.
            if (Math.Abs(data.NormalizedReturnLoss - -1) < EPSILON ||
                Double.IsNaN(data.NormalizedReturnLoss) ||
                Double.IsInfinity(data.NormalizedReturnLoss))
            {
                orlTxt.Text = GetString(Resource.String.orl_status_enter_length);
            }
            else
            {
                // Decimal.Round rounds half to even, so 45.26 shows as "45.3" and 45.25 as "45.2",
                // each followed by the dB label.
                decimal roundNumber = Decimal.Round((decimal)currentValue, 1);
                orlTxt.Text = String.Format("{0:F1} {1}", roundNumber, dBLabel);
            }

            var newText = orlTxt.Text;           
            // Passing true makes the colour always black, so the old and new texts are not
            // compared.
            orlTxt.SetTextColor(GetTextColorBasedOnValueChange(oldText, newText, true));
            // Every redraw of a row restarts the blink animation.
            orlTxt.StartAnimation(_animationBlink);
            return viewInstance;
        }

        private Android.Graphics.Color GetTextColorBasedOnValueChange(string oldReading, string newReading, bool ignore = false)
        {
            // With ignore false, the two readings are compared as numbers: for example "44.1 dB"
            // after "45.3 dB" is lower and gives green, while a higher reading gives red.
            if(ignore)
                return Android.Graphics.Color.Black;

            decimal oldDecimal = ExtractDecimalFromText(oldReading);
            decimal newDecimal = ExtractDecimalFromText(newReading);

            if(newDecimal > oldDecimal)
                return Android.Graphics.Color.Red;

            if(newDecimal == oldDecimal)
                return Android.Graphics.Color.Black;

            return Android.Graphics.Color.Green;
        }

        private decimal ExtractDecimalFromText(string textWithUnits)
        {
            // Returns 0 when the text holds no number or the match fails to parse, because
            // TryParse then leaves result at 0.
            decimal result = 0.0m;

            // Takes the first signed number in the text, so "45.3 dB" yields 45.3 and the unit is
            // ignored.
            Match match = Regex.Match(textWithUnits, @"([-+]?[0-9]*\.?[0-9]+)");
            if (match.Success)
            {
                decimal.TryParse(match.Groups[1].Value, out result);
            }

            return result;
        }

        private View UpdateEngineListTemplate(int index, string item, View view)
        {
            // Reuses the given view and inflates the spinner row layout only when it is null, then
            // writes the item into itemName.
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.spinner_wrap_layout, null);
            }

            view.FindViewById<TextView>(Resource.Id.itemName).Text = item;
            return view;
        }

        private void OnErrorMessageReceived()
        {
            // A null message shows nothing, so clearing the error does not show an empty toast.
            if (ViewModel.ErrorMessage != null)
            {
                Android.Widget.Toast.MakeText(Context, ViewModel.ErrorMessage, ToastLength.Short).Show();
            }
        }

        private void OnRunningStateChanged()
        {   
            // The label is set on the UI thread: the start text while stopped, otherwise the stop
            // text.
            Activity.RunOnUiThread(
                () =>
                {
                    _startTestButton.Text = ViewModel.IsStopped ? Resources.GetString(Resource.String.orl_btn_start) : Resources.GetString(Resource.String.orl_btn_stop);
                });
        }


        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Kept in a field because SetViewReferences looks up its child views on every resume.
            _fragmentView = inflater.Inflate(Resource.Layout.fragment_manual_orl, container, false);
            return _fragmentView;
        }
    }
}
