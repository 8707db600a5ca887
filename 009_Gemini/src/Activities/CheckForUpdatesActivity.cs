/*
 * Lets the user fetch the remote software version list, compare it with the versions in the local
 * repository and, after confirming in a dialog, store the new ones. A button click runs
 * CheckForUpdates, which disables the button, shows the progress bar and keeps the difference in
 * _newVersions. It then restores the UI and opens the confirmation dialog only when that list is
 * non-empty. ApplyUpdates reads _newVersions when the dialog is confirmed, so the field carries
 * state from the check to the confirmation.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Gemini.Client;
using Gemini.Fragments.DialogFragments;
using Gemini.Shared;
using System.Collections.Generic;
using System.Linq;
using System;
using Gemini.Repository;

namespace Gemini.Activities
{
    [Activity (Label = "@string/check_for_updates_button", 
               ParentActivity = typeof(ProjectListActivity),
               Theme = "@style/Gemini",
               ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
    public class CheckForUpdatesActivity : BaseFragmentActivity
    {
        private IGalaxyClient _galaxyClient;
        private ISoftwareVersionRepository _softwareRepository;

        private List<SoftwareVersion> _newVersions;
        
        private Button _checkForUpdates;
        private TextView _noUpdates;
        private ProgressBar _underway;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_checkforupdates);

            _checkForUpdates = FindViewById<Button>(Resource.Id.button_checkforupdates);
            _checkForUpdates.Click += (sender, e) => CheckForUpdates();
            
            _noUpdates = FindViewById<TextView>(Resource.Id.text_no_updates);
            // Both the no-updates message and the progress bar start hidden; they only appear once
            // a check begins or ends.
            _noUpdates.Visibility = Android.Views.ViewStates.Invisible;
            
            _underway = FindViewById<ProgressBar>(Resource.Id.progress_checking_updates);
            _underway.Visibility = Android.Views.ViewStates.Invisible;
        }
        
        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            _galaxyClient = this.GetService<IGalaxyClient>();
            _softwareRepository = this.GetService<ISoftwareVersionRepository>();
        }

        private void CheckForUpdates()
        {
            UpdateUiForChecking();

            try
            {
                _newVersions = CheckForNewVersions();
            }
            catch (Exception ex)
            {
                // Any exception from the request or from the repository lands here, and execution
                // still continues to the UI reset below.
                Console.Error.WriteLine("Failed to check for updates - exception: {0}\n{1}", ex.Message, ex.StackTrace);
                Toast.MakeText(this, Resources.GetString(Resource.String.versions_no_internet), ToastLength.Short).Show();
            }

            RunOnUiThread(() =>
            {
                // A null list (no successful check yet) and an empty one both count as no updates,
                // which shows the no-updates message and skips the dialog.
                var thereAreUpdates = _newVersions != null && _newVersions.Count > 0;
                UpdateUiForCheckingComplte(thereAreUpdates);
                GetUserToConfirmUpdates(thereAreUpdates);
            });
        }

        private void ApplyUpdates()
        {
            Console.WriteLine("Applying updates...");
            foreach (var version in _newVersions)
            {
                _softwareRepository.Put(version);
                Console.WriteLine("Applied update {0}", version.Id);
            }
        }

        private void UpdateUiForChecking()
        {
            RunOnUiThread(() =>
            {
                _checkForUpdates.Enabled = false;
                _underway.Visibility = Android.Views.ViewStates.Visible;
                _noUpdates.Visibility = Android.Views.ViewStates.Invisible;
            });
        }

        private void UpdateUiForCheckingComplte(bool updates)
        {
            _noUpdates.Visibility = updates ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
            _underway.Visibility = Android.Views.ViewStates.Invisible;
            _checkForUpdates.Enabled = true;
        }

        private List<SoftwareVersion> CheckForNewVersions()
        {
            var versions = _galaxyClient.GetSoftwareVersions().Select(json =>
            {
                // Splits each package name at its first dot: for "alpha.beta.gamma", path is
                // "alpha" and type is "beta.gamma". A name with no dot, such as "alpha", gives
                // "alpha" for both path and type.
                var path = json.pkg.Split('.')[0];
                var type = json.pkg.Replace($"{path}.", "");
                return new SoftwareVersion(path, type, json.version, json.url);
            }).ToList();

            var oldVersions = _softwareRepository.List();
            // Except is a set difference, so it drops versions already stored, as judged by
            // SoftwareVersion equality, and also collapses duplicates within the fetched list.
            return versions.Except(oldVersions).ToList();
        }

        private void GetUserToConfirmUpdates(bool updates)
        {
			if(updates)
			{
                var confirmDialog = new ConfirmSoftwareUpdatesDialogFragment();
                confirmDialog.Confirmed += () => ApplyUpdates();
                confirmDialog.Show(FragmentManager, "ConfirmUpdate");
            }
        }
    }
}
