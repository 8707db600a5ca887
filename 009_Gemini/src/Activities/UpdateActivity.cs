/*
 * Keeps one UpdateItem as the only row of the list adapter and lets the installer service drive it
 * through callbacks. The service is built with the client, the version repository, the messenger
 * and the emulation flag; it starts on resume only while the view model reports the instrument
 * connected and stops on pause. OnSoftwareRequiresUpdate fills the row with the packages found,
 * the update button queues each package with OnStatusUpdate as its progress callback, and
 * OnReadyToInstall finishes through CompleteInstall and OnInstallStarted. Each callback changes
 * the item and posts NotifyDataSetChanged to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Client;
using Gemini.Installer;
using Gemini.Olts;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Software updates of the connected instrument: the packages that need an update are listed
    /// in one row, whose button downloads each and pushes it to the instrument; the installer
    /// service reports when a pushed package is ready, and the install then starts.
    /// </summary>
    [Activity(Label = "Updates", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class UpdateActivity : BaseFragmentActivity
    {
        private ListView _updateList;
        private UpdateAdapter _adapter;
        /// <summary>
        /// The single row the adapter shows; changing its fields and notifying the adapter is how
        /// the screen updates.
        /// </summary>
        private UpdateItem _updateItem;
        private InstallerService _installerService;

        public UpdateViewModel ViewModel { get; private set; }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<UpdateViewModel>();
            _installerService = new InstallerService(GetService<IGalaxyClient>(), GetService<SoftwareVersionRepository>(), _messenger, GeminiEnvironment.EmulationMode);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_update);
            _titleText.Text = Resources.GetString(Resource.String.check_for_updates_button);

            // Until the service reports, the row shows the check label as pending download with an
            // empty package list, so the update button queues nothing.
            _updateItem = new UpdateItem(this)
            {
                PackageText = Resources.GetString(Resource.String.check_for_updates_button),
                Status = InstallerStatusType.PendingDownload,
                PackageUpdates = new List<FoundationPackageInfo>()
            };
            _updateList = FindViewById<ListView>(Resource.Id.update_list);
            _adapter = new UpdateAdapter(LayoutInflater, this, Resource.Layout.update_list_item, new List<UpdateItem> { _updateItem });
            _updateList.Adapter = _adapter;

            // Listeners are set once per creation; the service only calls them after Start in
            // OnResume.
            _installerService.SetOnSoftwareRequiresUpdateListener(OnSoftwareRequiresUpdate);
            _installerService.SetOnReadyToInstallListener(OnReadyToInstall);
        }

        /// <summary>
        /// The instrument is asked for its packages only while it is connected.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (ViewModel.IsRogueConnected())
            {
                _installerService.Start();
            }
            else
            {
                Toast.MakeText(this, Resource.String.waiting_for_rogue_connection, ToastLength.Long).Show();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _installerService.Stop();
        }

        public void OnUpdateButtonClicked(Button button)
        {
            // Resets the row's position; each status update then sets it to the reported package's
            // one-based place.
            _updateItem.CurrentIndex = 0;
            foreach (var package in _updateItem.PackageUpdates)
            {
                // Every package is handed to the service in one loop, without waiting for the
                // previous one.
                _installerService.UpdateItem(package, OnStatusUpdate);
            }
        }

        void OnSoftwareRequiresUpdate(List<FoundationPackageInfo> packages)
        {
            _updateItem.PackageUpdates = packages;
            // With nothing to update nothing is pending: a complete row with no text of its own shows no status.
            if (packages.Count == 0)
            {
                _updateItem.Status = InstallerStatusType.Complete;
            }
            // MaxIndex is the package count, e.g. 3 for three packages, against which CurrentIndex
            // runs from 1 to 3.
            _updateItem.MaxIndex = packages.Count;
            // Each package shows as name then version, joined by commas, e.g. two packages give "a
            // 1.2, b 3.0".
            _updateItem.PackageText = packages.Count == 0 ? Resources.GetString(Resource.String.label_no_updates)
                : string.Join(", ", packages.Select(p => p.Package + " " + p.Version));
            RunOnUiThread(_adapter.NotifyDataSetChanged);
        }

        void OnStatusUpdate(InstallerStatusType type, FoundationPackageInfo package, int progress, Exception error)
        {
            // Any error overrides the reported status; a null error also clears an earlier error
            // message.
            _updateItem.Status = error == null ? type : InstallerStatusType.Error;
            _updateItem.ErrorMessage = error?.Message;
            _updateItem.Progress = progress;
            // IndexOf is zero-based, so adding one gives 1 for the first package; a package not in
            // the list gives 0.
            _updateItem.CurrentIndex = _updateItem.PackageUpdates.IndexOf(package) + 1;
            RunOnUiThread(_adapter.NotifyDataSetChanged);
        }

        void OnReadyToInstall(bool ready)
        {
            // A false notification is ignored and leaves the row as it is.
            if (ready)
            {
                _installerService.CompleteInstall(OnInstallStarted);
            }
        }

        void OnInstallStarted(bool started, Exception exception)
        {
            _updateItem.Status = started ? InstallerStatusType.Complete : InstallerStatusType.Error;
            // The done label is set whether or not the install started; the Error status and
            // message tell the two apart.
            _updateItem.StatusText = Resources.GetString(Resource.String.label_done);
            _updateItem.ErrorMessage = exception?.Message;
            RunOnUiThread(_adapter.NotifyDataSetChanged);
        }
    }
}
