/*
 * Shows a status strip with a cloud half (cloud button, its label and a sync indicator) and a
 * device half (device button and its label). The constructor requires a ConnectionStatusViewModel
 * from the service locator. OnCreateView finds the controls. Between OnResume and OnPause the
 * fragment listens to sync adapter and account events and keeps MvvmLight bindings on view model
 * properties. Each change is redrawn on the UI thread. Feature flags decide which halves are
 * visible. Tapping the cloud button signs in, pauses or resumes syncing, depending on the cloud
 * state. Tapping the device button opens the device selection activity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Helpers;
using CommonServiceLocator;
using Gemini.Activities;
using Plugin.Settings.Abstractions;
using Android.Views.Animations;
using Android.Graphics;
using Android.Util;

namespace Gemini.Fragments
{
    public class StatusFragment : BaseFragment
    {
        /// <summary>
        /// Read on every redraw to decide which halves of the strip are shown; it is resolved again
        /// in UpdateConnectedStatus if it is null.
        /// </summary>
        Shared.IFeatureService _featureService;

        ViewModels.ILoginViewModel _loginViewModel;

        /// <summary>
        /// Resolved in InjectDependenciesAndInitialiseData; its SignedIn and SignedOut events are
        /// subscribed only while the fragment is resumed.
        /// </summary>
        Services.IAccountService accountService;

        Services.SyncAdapter syncAdapter;

        View wrapper;

        Button connectedStatusCloud;
        Button connectedStatusDevice;

        TextView _mitetoLabel;
        TextView _rogueLabel;

        View syncUnderway;
        ProgressBar _deviceConnectionProgress;

        /// <summary>
        /// Mirrors the sync adapter: seeded from IsSyncing on injection, then set by the
        /// SyncStarted, SyncStopped and SyncFailed handlers.
        /// </summary>
        bool syncing = false;
        bool _uiDisplayingConnected = false;

        /// <summary>
        ///  ViewModel and other View bindings
        /// </summary>
        List<Binding> _bindings;


        /// <summary>
        /// The view model is mandatory. An InvalidOperationException from the locator is only
        /// logged and leaves vm null, which then ends in an ArgumentNullException. Other exceptions
        /// from the locator propagate unchanged.
        /// </summary>
        public StatusFragment()
            : base()
        {
            ViewModels.ConnectionStatusViewModel vm = null;
            try
            {
                vm = ServiceLocator.Current.GetInstance<ViewModels.ConnectionStatusViewModel>();
            }
            catch (InvalidOperationException ex)
            {
                LogError("StatusFragment InvalidOperationException {0}", ex.Message);
            }
            if (vm == null)
            {
                LogError("StatusFragment ViewModel was null");
                throw new ArgumentNullException("ViewModel");
            }
            ViewModel = vm;

            _featureService = ServiceLocator.Current.GetInstance<Shared.IFeatureService>();
            _loginViewModel = ServiceLocator.Current.GetInstance<ViewModels.ILoginViewModel>();
        }

        /// <summary>
        /// The one-argument overload passes an empty argument array, so the message is logged with
        /// no format arguments.
        /// </summary>
        public void LogError(string msg)
        {
            Logger.GetLogger().Log(msg, new object[] { });
        }

        public void LogError(string msg, params object[] args)
        {
            Logger.GetLogger().Log(msg, args);
        }


        public ViewModels.ConnectionStatusViewModel ViewModel { get; set; }

        /// <summary>
        /// Resolves the services that SetEventHandlers and UnSetEventHandlers later use, and takes
        /// the adapter's current sync flag as the starting value.
        /// </summary>
        protected internal override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            accountService = GetService<Services.IAccountService>();
            syncAdapter = GetService<Services.SyncAdapter>();
            syncing = syncAdapter.IsSyncing;
        }

        /// <summary>
        /// Called when [create view].
        /// </summary>
        /// <param name="inflater">The inflater.</param>
        /// <param name="container">The container.</param>
        /// <param name="savedInstanceState">State of the saved instance.</param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_status, container, false);
            // BindView runs before the view model check, so the controls are found and wired even
            // when an early return below skips the device refresh.
            BindView(view);
            // get the reference to the viewmodel if not set already
            if (ViewModel == null)
            {
                try
                {
                    ViewModels.ConnectionStatusViewModel vm = ServiceLocator.Current.GetInstance<ViewModels.ConnectionStatusViewModel>();
                    ViewModel = vm;
                }
                catch (InvalidOperationException ex)
                {
                    LogError("StatusFragment.OnCreateView InvalidOperationException {0}", ex.Message);
                    // no use continuhing; return the created view 
                    return view;
                }

                // The locator returned null instead of throwing; the view is returned without
                // requesting device info.
                if (ViewModel == null)
                {
                    LogError("StatusFragment.OnCreateView ViewModel was null ");
                    return view;
                }
            }
            // refresh foundation device info upon start
            ViewModel.GetFoundationDeviceInfo();

            UpdateViewState();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The order is resume the view model, subscribe events, redraw, then bind. OnPause
            // undoes these in the opposite order, so events and bindings exist only while the
            // fragment is in the foreground.
            ViewModel.OnResume();
            SetEventHandlers();
            UpdateViewState();
            BindToViewModel();
			
        }

        public override void OnPause()
        {
            base.OnPause();
            // Every += in SetEventHandlers has a matching -= here, so resuming and pausing
            // repeatedly never stacks duplicate handlers.
            UnSetEventHandlers();
            UnBindViewModel();
            ViewModel.OnPause();

        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// All sync and sign-in events lead to UpdateViewState. Only the three sync handlers also
        /// update the syncing flag first.
        /// </summary>
        void SyncStarted()
        {
            syncing = true;
            UpdateViewState();
        }

        void SyncStopped()
        {
            syncing = false;
            UpdateViewState();
        }
        /// <summary>
        /// The exception is not inspected; a failed sync is treated like a stopped one.
        /// </summary>
        void SyncFailed(Exception e)
        {
            syncing = false;
            UpdateViewState();
        }

        void SignedIn()
        {
            UpdateViewState();
        }

        void SignedOut()
        {
            UpdateViewState();
        }

        /// <summary>
        /// Slides the strip in or out. When showing, the wrapper becomes visible as the animation
        /// starts so the slide can be seen. When hiding, it becomes Gone only when the animation
        /// ends, and the status is then refreshed.
        /// </summary>
        private void ShowConnectedStatus(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                // The controls are null until OnCreateView has run, so there is nothing to animate
                // yet.
                if (connectedStatusCloud == null)
                {
                    return;
                }

                connectedStatusCloud.Visibility = ViewStates.Visible;

                if (show)
                {
                    Animation anim = AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_from_top);
                    anim.AnimationStart += (object sender, Animation.AnimationStartEventArgs e) =>
                    {
                        this.wrapper.Visibility = ViewStates.Visible;
                    };

                    this.wrapper.StartAnimation(anim);
                }
                else
                {
                    Animation anim = AnimationUtils.LoadAnimation(Activity, Resource.Animation.slide_to_top);
                    anim.AnimationEnd += (object sender, Animation.AnimationEndEventArgs e) =>
                    {
                        this.wrapper.Visibility = ViewStates.Gone;
                    };
                    this.wrapper.StartAnimation(anim);
                    UpdateConnectedStatus();
                }
            });
        }

        private void UpdateConnectedStatus()
        {
            // Everything runs inside a UI-thread callback because it changes view properties. The
            // null check covers calls made before the controls have been found.
            Activity.RunOnUiThread(() =>
            {
                if (connectedStatusCloud == null || connectedStatusDevice == null)
                {
                    return;
                }              

                // make sure _featureService was assigned
                if (_featureService == null)
                {
                    // A failed lookup is only written to the debug log.
                    try
                    {
                        _featureService = ServiceLocator.Current.GetInstance<Shared.IFeatureService>();
                    } 
                    catch (Exception ex)
                    {
                        Log.Debug("RogueApp", "StatusFragment.UpdateConnectedStatus failed resetting _featureService {0}", ex.Message);
                    }
                }

                // if both features are disabled hide the whole status fragment
                if (!_featureService.IsFeatureEnabled(Shared.Feature.MitetoStatus)
                    && !_featureService.IsFeatureEnabled(Shared.Feature.ConnectStatus))
                {
                    wrapper.Visibility = ViewStates.Gone;
                }
                else
                {
                    wrapper.Visibility = ViewStates.Visible;
                }

                // ConnectStatus controls the device half: its label and the device button.
                if (!_featureService.IsFeatureEnabled(Shared.Feature.ConnectStatus))
                {
                    _rogueLabel.Visibility = ViewStates.Gone;
                    connectedStatusDevice.Visibility = ViewStates.Gone;
                }
                else
                {
                    _rogueLabel.Visibility = ViewStates.Visible;
                    connectedStatusDevice.Visibility = ViewStates.Visible;

                }

                // With MitetoStatus off, the cloud half and the sync indicator are hidden. The
                // early return also skips the cloud text update.
                if (!_featureService.IsFeatureEnabled(Shared.Feature.MitetoStatus))
                {
                    _mitetoLabel.Visibility = ViewStates.Gone;
                    connectedStatusCloud.Visibility = ViewStates.Gone;
                    syncUnderway.Visibility = ViewStates.Gone;
                    return;
                }
                else
                {
                    _mitetoLabel.Visibility = ViewStates.Visible;
                }

               
                // Runs only when MitetoStatus is enabled; it sets the cloud button's text and
                // colour from the network and cloud states.
                UpdateCloudConnectionStateUi();


            });
        }

        /// <summary>
        /// Update View-State
        /// </summary>
        private void UpdateViewState()
        {
                // Every event-driven redraw goes through here, and from here through the feature
                // checks in UpdateConnectedStatus.
                UpdateConnectedStatus();
        }
#region BIND_VIEW

        /// <summary>
        /// Click handlers are attached once per created view. The device button starts with a
        /// default text until UpdateStatusMessage sets its real text.
        /// </summary>
        private void BindView(View view)
        {
            this._mitetoLabel = view.FindViewById<TextView>(Resource.Id.mitetoLabel);
            this._rogueLabel = view.FindViewById<TextView>(Resource.Id.rogueLabel);

            connectedStatusCloud = view.FindViewById<Button>(Resource.Id.connected_status_cloud);
            connectedStatusCloud.Click += HandleTouchCloudButton;

            connectedStatusDevice = view.FindViewById<Button>(Resource.Id.connected_status_device);
            connectedStatusDevice.Click += HandleTouchDeviceButton;
            connectedStatusDevice.Text = GetString(Resource.String.status_message_turbomodule_connected);

            syncUnderway = view.FindViewById<View>(Resource.Id.sync_underway);
            this._deviceConnectionProgress = view.FindViewById<ProgressBar>(Resource.Id.deviceConnectionProgress);
            wrapper = view.FindViewById<View>(Resource.Id.statusWrapper);
        }

        private void HandleTouchDeviceButton(object sender, EventArgs ea)
        {

            // When the Bluetooth feature is off, a tap on the device button does nothing.
            if (_featureService.IsFeatureEnabled(Shared.Feature.Bluetooth))
            {
                Intent intent = new Intent(Activity, typeof(RogueSelectActivity));
                Activity.RunOnUiThread(() => { Activity.StartActivity(intent); });
            }
        }

        private void HandleTouchCloudButton(object sender, EventArgs ea)
        {
            // An Offline state shows the login page when a network is available, and otherwise
            // tells the user to connect. Paused resumes syncing and Online pauses it. Any other
            // state, such as LoggingOut, ignores the tap.
            if (ViewModel.CloudConnectionState == Shared.CloudConnectionStateEnum.Offline)
            {
                // it is possible the user is not logged in, prompt for Login
                if (ViewModel.NetworkConnectionState == Shared.NetworkStateEnum.NetworkAvailable)
                {
                    // send signin request
                    _loginViewModel.ShowLoginPage(Activity);

                }
                else
                {
                    // network connectivity error
                    ViewModel.TellUserToConnectToNetwork(Activity);
                }
            }
            else if (ViewModel.CloudConnectionState == Shared.CloudConnectionStateEnum.Paused)
            {
                ViewModel.ResumeSyncing();

            }
            else if (ViewModel.CloudConnectionState == Shared.CloudConnectionStateEnum.Online)
            {
                ViewModel.PauseSyncing();
            }
        }

#endregion
#region BIND_VIEW_MODEL

        /// <summary>
        /// Removes the ViewModel properties bindings.
        /// </summary>
        void UnBindViewModel()
        {
            // Returns at once when nothing is bound. Setting the list to null afterwards marks the
            // bindings as detached, so a second call does nothing.
            if (_bindings == null) return;
            foreach (var binding in _bindings)
            {
                binding.Detach();
            }
            _bindings = null;
            System.Console.WriteLine("UnBindViewModel(): Succesfully detached all binding properties");
        }
        /// <summary>
        /// Binds to  viewmodel.
        /// </summary>
        private void BindToViewModel()
        {
            // A new list is built on each resume. Each binding's callback checks Activity, because
            // the fragment may be detached when a property changes, and then redraws on the UI
            // thread.
            _bindings = new List<Binding>();
            // A FoundationDevice change passes WaitingForDevice on; ConnectionToRogueChanged
            // inverts it into a connected flag.
            _bindings.Add(this.SetBinding(() => ViewModel.FoundationDevice).WhenSourceChanges(
                () =>
                {
                    if (Activity != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            this.ConnectionToRogueChanged(ViewModel.WaitingForDevice);
                        });
                    }
                }));

            // The cloud text depends on both the cloud state and the network state, so a change to
            // either one redraws it.
            _bindings.Add(this.SetBinding(() => ViewModel.CloudConnectionState).WhenSourceChanges(
                () =>
                {
                    if (Activity != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            UpdateCloudConnectionStateUi();

                        });
                    }
                }));

            _bindings.Add(this.SetBinding(() => ViewModel.NetworkConnectionState).WhenSourceChanges(
                () =>
                {
                    if (Activity != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            UpdateCloudConnectionStateUi();
                        });
                    }
                }));

            // A CloudSyncState change only affects the sync indicator.
            _bindings.Add(this.SetBinding(() => ViewModel.CloudSyncState).WhenSourceChanges(
                () =>
                {
                    if (Activity != null)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            UpdateCloudSyncStateUi();
                        });
                    }
                }));
        }

        /// <summary>
        /// The network state is checked first. Without a network the button shows red no-network
        /// text, whatever the cloud state. With a network, each cloud state sets its own text and
        /// colour; for example, Paused gives yellow text. A cloud state not listed in the switch
        /// leaves the previous text. This method does not switch to the UI thread itself; its
        /// callers call it from UI-thread callbacks.
        /// </summary>
        private void UpdateCloudConnectionStateUi()
        {
            if (ViewModel.NetworkConnectionState == Shared.NetworkStateEnum.NetworkAvailable)
            {
                switch (ViewModel.CloudConnectionState)
                {
                    case Shared.CloudConnectionStateEnum.Online:
                        connectedStatusCloud.Text = GetString(Resource.String.status_status_miteto_connected);
                        connectedStatusCloud.SetTextColor(Color.Green);
                        break;
                    case Shared.CloudConnectionStateEnum.LoggingOut:
                        connectedStatusCloud.Text = GetString(Resource.String.status_message_terms_not_readt);
                        connectedStatusCloud.SetTextColor(Color.Yellow);
                        break;
                    case Shared.CloudConnectionStateEnum.Offline:
                        connectedStatusCloud.Text = GetString(Resource.String.status_message_turbomodule_connected);
                        connectedStatusCloud.SetTextColor(Color.White);
                        break;
                    case Shared.CloudConnectionStateEnum.Paused:
                        connectedStatusCloud.Text = GetString(Resource.String.status_message_label_tap_to_signin);
                        connectedStatusCloud.SetTextColor(Color.Yellow);
                        break;
                }

            }
            else
            {
                connectedStatusCloud.Text = GetString(Resource.String.status_message_no_network);
                connectedStatusCloud.SetTextColor(Color.Red);
            }
            // The cloud button ends up visible in every branch.
            connectedStatusCloud.Visibility = ViewStates.Visible;
        }

        private void UpdateCloudSyncStateUi()
        {
            // Both syncing states show the indicator and NotSyncing hides it; any other value
            // leaves it as it was.
            switch (ViewModel.CloudSyncState)
            {
                case Shared.CloudSyncStateEnum.NotSyncing:
                    syncUnderway.Visibility = ViewStates.Gone;
                    break;
                case Shared.CloudSyncStateEnum.SyncingWithBacklog:
                    syncUnderway.Visibility = ViewStates.Visible;
                    break;
                case Shared.CloudSyncStateEnum.Syncing:
                    syncUnderway.Visibility = ViewStates.Visible;
                    break;

            }
        }
        /// <summary>
        /// Connections to local Rogue device changed.
        /// </summary>
        /// <param name="waitingForDevice">if set to <c>true</c> [waiting for device].</param>
        private void ConnectionToRogueChanged(bool waitingForDevice)
        {
            if(Activity == null)
            {
                return;
            }
            System.Console.WriteLine("ConnectionToRogueChanged(): Waiting for device to connect {0}", waitingForDevice);
            Activity.RunOnUiThread(() =>
            {
                // The flag is inverted: waitingForDevice true means the device is not connected,
                // so the button gets white default text.
                this.UpdateStatusMessage(!waitingForDevice);
            });
        }
      

        /// <summary>
        /// Updates the status message.
        /// </summary>
        /// <param name="isMitetoConnected">if set to <c>true</c> [is miteto connected].</param>
        private void UpdateStatusMessage(bool isMitetoConnected)
        {
            // get the reference to the viewmodel if not set already
            if (ViewModel == null)
            {
                // If the view model is missing, it is resolved again. On failure or null, the
                // device button falls back to white default text and stops there.
                try
                {
                    ViewModels.ConnectionStatusViewModel vm = ServiceLocator.Current.GetInstance<ViewModels.ConnectionStatusViewModel>();
                    ViewModel = vm;
                }
                catch (InvalidOperationException ex)
                {
                    LogError("StatusFragment.UpdateStatusMessage InvalidOperationException {0}", ex.Message);
                    connectedStatusDevice.SetTextColor(Color.White);
                    connectedStatusDevice.Text = GetString(Resource.String.status_message_turbomodule_connected);
                    return;
                }

                if(ViewModel == null)
                {
                    LogError("StatusFragment.UpdateStatusMessage ViewModel was null ");
                    connectedStatusDevice.SetTextColor(Color.White);
                    connectedStatusDevice.Text = GetString(Resource.String.status_message_turbomodule_connected);
                    return;
                }
            }

            // Emulation mode takes precedence over the connection state. The progress bar is not
            // changed in this branch.
            if (ViewModel.IsInEmulationMode)
            {
                connectedStatusDevice.SetTextColor(Color.Green);
                connectedStatusDevice.Text = GetString(Resource.String.status_message_emulation_01);
            }
            else
            {
                // The colour and text come from the helpers below; once a real status has been
                // shown, the connection progress bar is hidden.
                connectedStatusDevice.SetTextColor(GetDeviceSerialNumberColorIndicator(isMitetoConnected));
                connectedStatusDevice.Text = GetDeviceSerialNumberText(isMitetoConnected);
                _deviceConnectionProgress.Visibility = ViewStates.Gone;
            }
        }
       
        /// <summary>
        /// Not connected gives white. Connected but IsTurboModuleConnected false gives yellow. Both
        /// connected gives green.
        /// </summary>
        Color GetDeviceSerialNumberColorIndicator(bool isDeviceConnected)
        {
            if (!isDeviceConnected)
                return Color.White;

            if (!ViewModel.IsTurboModuleConnected)
                return Color.Yellow;

            return Color.Green;
        }

        /// <summary>
        /// When connected, the button shows the device's serial number. Any exception, such as one
        /// from a FoundationDevice that is not set, is logged and replaced by the default string.
        /// </summary>
        string GetDeviceSerialNumberText(bool isDeviceConnected)
        {
            try
            {
                if (isDeviceConnected)
                    return ViewModel.FoundationDevice.SerialNumber;
                else
                    return GetString(Resource.String.status_message_turbomodule_connected);
            }
            catch (Exception ex)
            {
                LogError("StatusFragment.GetDeviceSerialNumberText Exception: {0}", ex.Message);
                return GetString(Resource.String.status_message_turbomodule_connected);
            }
        }
#endregion
        /// <summary>
        /// Called from OnResume; each subscription is removed again in UnSetEventHandlers during
        /// OnPause.
        /// </summary>
        void SetEventHandlers()
        {
            syncAdapter.SyncStart += SyncStarted;
            syncAdapter.SyncStop += SyncStopped;
            syncAdapter.SyncFailed += SyncFailed;
            accountService.SignedIn += SignedIn;
            accountService.SignedOut += SignedOut;
        }

        void UnSetEventHandlers()
        {
            syncAdapter.SyncStart -= SyncStarted;
            syncAdapter.SyncStop -= SyncStopped;
            syncAdapter.SyncFailed -= SyncFailed;
            accountService.SignedIn -= SignedIn;
            accountService.SignedOut -= SignedOut;
        }

    }
}
