/*
 * Backs the settings screen with PreferenceViewModel, taken from the constructor or, failing that,
 * from the service locator. Views are found when the layout is inflated. Each resume initialises
 * the view model, copies the cloud address and the logging flag into their views once, then
 * attaches bindings and handlers; each pause cancels any running log fetch and detaches all of
 * them. The licence, device, carrier and log texts follow the view model through bindings that
 * write on the UI thread. Button and checkbox handlers pass user actions straight to the view
 * model; saving a new cloud address stores it in the default shared preferences before switching,
 * and the view model's MitetoUrlChangedByUser event signs the user out of the current account.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Activities;
using Gemini.ViewModels;
using LANLADOR.Foundation.Common;

namespace Gemini.Fragments.Preferences
{
    /// <summary>
    /// The settings and about screen: the cloud address (kept as the default preference the start
    /// reads), the module's licence, device and carrier information, the Rogue's log, the support
    /// e-mail, the logging level and the open source licences.
    /// </summary>
    public class GeminiPreferenceFragment : BaseFragment
    {
        /// <summary>
        /// Held from OnCreateView onward; the handlers and bindings that use them exist only
        /// between resume and pause.
        /// </summary>
        private EditText _mitetoUrl;
        private Button _mitetoUrlButton;
        private TextView _license;
        private TextView _deviceInformation;
        private TextView _carrierInformation;
        private CheckBox _popupConfirmation;
        private CheckBox _enhancedSyncLogging;
        private Button _fetchLogButton;
        private TextView _log;
        private Button _supportEmailButton;
        private Button _openSourceLicensesButton;
        /// <summary>
        /// Built by SetBindings on every resume and detached on every pause.
        /// </summary>
        private List<Binding> _bindings;

        public PreferenceViewModel ViewModel { get; private set; }

        /// <summary>
        /// Parameterless constructor so Android can re-create the fragment; it falls back to the
        /// service locator.
        /// </summary>
        public GeminiPreferenceFragment()
            : this(null)
        {
        }

        /// <summary>
        /// Marks the constructor MVVM Light's SimpleIoc uses when it creates the fragment,
        /// injecting the view model.
        /// </summary>
        [GalaSoft.MvvmLight.Ioc.PreferredConstructor]
        public GeminiPreferenceFragment(PreferenceViewModel preferenceViewModel)
        {
            // With no view model given, the locator is tried; an InvalidOperationException is
            // logged and leaves ViewModel null.
            if (preferenceViewModel == null)
            {
                try
                {
                    preferenceViewModel = ServiceLocator.Current.GetInstance<PreferenceViewModel>();
                }
                catch (InvalidOperationException ioe)
                {
                    Log.Error("GeminiPreferenceFragment InvalidOperationException {0}", ioe.Message);
                }
            }

            ViewModel = preferenceViewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The container is not attached here; the fragment manager adds the returned view
            // itself.
            View view = inflater.Inflate(Resource.Layout.fragment_preferences, container, false);

            _mitetoUrl = view.FindViewById<EditText>(Resource.Id.preferences_miteto_url);
            _mitetoUrlButton = view.FindViewById<Button>(Resource.Id.preferences_miteto_url_button);
            _license = view.FindViewById<TextView>(Resource.Id.preferences_license);
            _deviceInformation = view.FindViewById<TextView>(Resource.Id.preferences_device_information);
            _carrierInformation = view.FindViewById<TextView>(Resource.Id.preferences_carrier_information);
            _popupConfirmation = view.FindViewById<CheckBox>(Resource.Id.preferences_popup_confirmation);
            _enhancedSyncLogging = view.FindViewById<CheckBox>(Resource.Id.preferences_enhanced_sync_logging);
            _fetchLogButton = view.FindViewById<Button>(Resource.Id.preferences_fetch_log_button);
            _log = view.FindViewById<TextView>(Resource.Id.preferences_log);
            _supportEmailButton = view.FindViewById<Button>(Resource.Id.preferences_support_email_button);
            _openSourceLicensesButton = view.FindViewById<Button>(Resource.Id.preferences_open_source_licenses_button);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Init is called on every resume, before the address and flag are read into the views.
            ViewModel.Init();
            // A one-off copy, not a binding: edits in the field reach the view model only through
            // the save button.
            _mitetoUrl.Text = ViewModel.MitetoUrl;
            // Set before the CheckedChange handler is attached below, so this programmatic check
            // does not call SyncLoggingLevelChanged.
            _enhancedSyncLogging.Checked = ViewModel.UseEhnancedSyncLoging;

            SetBindings();
            _mitetoUrlButton.Click += OnMitetoUrlButtonClick;
            // Subscribed together with the other handlers, so the sign-out runs only while this
            // screen is resumed.
            ViewModel.MitetoUrlChangedByUser += OnMitetoUrlChangedByUser;
            _popupConfirmation.CheckedChange += OnPopupConfirmationCheckedChange;
            _enhancedSyncLogging.CheckedChange += OnEnhancedSyncLoggingCheckedChange;
            _fetchLogButton.Click += OnFetchLogButtonClick;
            _supportEmailButton.Click += OnSupportEmailButtonClick;
            _openSourceLicensesButton.Click += OnOpenSourceLicensesButtonClick;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Any unfinished log fetch is cancelled when the screen is left.
            ViewModel.CancelRogueLogFetch();
            _bindings.ForEach(binding => binding.Detach());
            _mitetoUrlButton.Click -= OnMitetoUrlButtonClick;
            ViewModel.MitetoUrlChangedByUser -= OnMitetoUrlChangedByUser;
            _popupConfirmation.CheckedChange -= OnPopupConfirmationCheckedChange;
            _enhancedSyncLogging.CheckedChange -= OnEnhancedSyncLoggingCheckedChange;
            _fetchLogButton.Click -= OnFetchLogButtonClick;
            _supportEmailButton.Click -= OnSupportEmailButtonClick;
            _openSourceLicensesButton.Click -= OnOpenSourceLicensesButtonClick;
        }

        void SetBindings()
        {
            _bindings = new List<Binding>
            {
                this.SetBinding(() => ViewModel.LicenseID).WhenSourceChanges(() =>
                {
                    // LicenseID holds a string resource id; with no value the field is emptied.
                    Activity.RunOnUiThread(() => _license.Text = ViewModel.LicenseID.HasValue ? GetString(ViewModel.LicenseID.Value) : string.Empty);
                }),
                this.SetBinding(() => ViewModel.DeviceInformation).WhenSourceChanges(() =>
                {
                    // Null device information shows as empty text; otherwise its ToString is
                    // shown.
                    Activity.RunOnUiThread(() => _deviceInformation.Text = ViewModel.DeviceInformation?.ToString());
                }),
                this.SetBinding(() => ViewModel.CarrierInformation).WhenSourceChanges(() =>
                {
                    // Captured before posting so the UI thread writes the value that raised the
                    // change; e.g. model X, serial 123 and hardware 2 show as "X 123 2".
                    var info = ViewModel.CarrierInformation;
                    Activity.RunOnUiThread(() => _carrierInformation.Text = info == null ? string.Empty : $"{info.Model} {info.SerialNumber} {info.HardwareVersion}");
                }),
                this.SetBinding(() => ViewModel.Log).WhenSourceChanges(() =>
                {
                    // The log is read when the posted action runs, so it shows the latest text at
                    // that moment.
                    Activity.RunOnUiThread(() => _log.Text = ViewModel.Log);
                })
            };
        }

        /// <summary>
        /// The address is kept as the default preference the next start reads, and the app
        /// switches to it now.
        /// </summary>
        void OnMitetoUrlButtonClick(object sender, EventArgs e)
        {
            ViewModel.MitetoUrl = _mitetoUrl.Text;
            // Commit writes the preference synchronously, so the new address is already stored
            // before the switch begins.
            var editor = PreferenceManager.GetDefaultSharedPreferences(Activity).Edit();
            editor.PutString(PreferenceViewModel.MitetoUrlPreferenceKey, ViewModel.MitetoUrl);
            editor.Commit();
            ViewModel.SwitchToDifferentMitetoCloud();
        }

        /// <summary>
        /// The account belongs to the cloud left behind, so the user is signed out of it.
        /// </summary>
        void OnMitetoUrlChangedByUser(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            GetService<Services.IAccountService>().SignOut();
        }

        void OnPopupConfirmationCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ViewModel.EnablePopupConfirmation(e.IsChecked);
        }

        void OnEnhancedSyncLoggingCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ViewModel.SyncLoggingLevelChanged(e.IsChecked);
        }

        void OnFetchLogButtonClick(object sender, EventArgs e)
        {
            ViewModel.GetRogueLogFile();
        }

        void OnSupportEmailButtonClick(object sender, EventArgs e)
        {
            // Passes the view model's current Log, the same text the log view shows.
            ViewModel.SendEmail(ViewModel.Log);
        }

        void OnOpenSourceLicensesButtonClick(object sender, EventArgs e)
        {
            // Started through the host activity.
            Activity.StartActivity(typeof(OpenSourceLicensesActivity));
        }
    }
}
