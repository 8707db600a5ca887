/*
 * Runs the remote test mode screen, where a switch swaps one fragment container between an MPO
 * fragment and a single-fiber fragment. Android's parameterless constructor makes sure the
 * bootstrapper has run, then fills the services from the service locator. OnCreate builds both
 * fragments, the drawer and the switch, and requests a wake lock. OnResume attaches the switch
 * handler, messenger messages and the MPO switch device notification and acquires the lock;
 * OnPause detaches all of these but keeps the lock. Turning MPO on requires a ready OLTS device
 * and a connected MPO device, and removing either device turns the switch back off.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Fragments;
using Gemini.Services;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Gemini.Playground;
using Gemini.Shared;
using LANLADOR.AppShell.Services.Interfaces;
using Mindscape.Raygun4Net;
using LANLADOR.Foundation.Common;
using Android.Support.V7.Widget;
using Android.Views.InputMethods;
using Android.Content;
using Android.Webkit;
using Java.Lang;
using GalaSoft.MvvmLight.Ioc;
using Android.Support.V4;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing;
using ZXing.Common;
using LANLADOR.AppShell.Kernel;
using Plugin.Connectivity;
using Android.Graphics;
using INavigationService = GalaSoft.MvvmLight.Views.INavigationService;

namespace Gemini.Activities
{
    /// <summary>
    /// Title comes from the remote menu string; the screen is locked to portrait.
    /// </summary>
    [Activity (Label = "@string/menu_item_remote",  Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)] 
	public class RemoteModeActivity : BaseFragmentActivity
    {
		#region View References
		/// <summary>
		/// Created in InitializeDrawer; menu selections and configuration changes are delegated to
		/// it.
		/// </summary>
		private GeminiDrawerHelper 			_drawerHelper;
		//Data-bound injections
		GalaSoft.MvvmLight.Messaging.IMessenger 		_messenger;
		IAccountService 							_accountService;
		INavigationService 							_navigationService;
		IOkDialogService 							_okDialogService;
		IWakeLockService                            _wakeLockService;
		/// <summary>
		/// Requested once in OnCreate, acquired in OnResume and released only in OnDestroy, so it
		/// stays held while the activity is paused.
		/// </summary>
		IWakeLock 									_lock;
		/// <summary>
		/// Used to subscribe to, and unsubscribe from, notifications for the MPO switch device.
		/// </summary>
		IFoundationManager							_foundation;

		List<GalaSoft.MvvmLight.Helpers.Binding>	_bindings;

		// view model for different fragments of remote mode
		private RemoteMpoModeViewModel       _mpoViewModel;
		/// <summary>
		/// Each view model is resolved in OnCreate and handed to its fragment.
		/// </summary>
		private RemoteSingleFiberModeViewModel _singleFiberViewModel;

		// remote mode fragments
	    private RemoteMpoModeFragment       _mpoModeFragment;
	    /// <summary>
	    /// Both fragments are built once in OnCreate and reused on every swap.
	    /// </summary>
	    private RemoteSingleFiberModeFragment _singleFiberModeFragment;

		/// <summary>
		/// Checked means MPO mode, unchecked means single-fiber mode.
		/// </summary>
		Switch							_isMpoSwitch;

		public 		RemoteModeViewModel 		ViewModel 		{ get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Takes every dependency directly, for callers that construct the activity themselves.
        /// </summary>
        public RemoteModeActivity(RemoteModeViewModel viewModel,
            IAccountService accountService, 
			INavigationService navigationService,
            GalaSoft.MvvmLight.Messaging.IMessenger messenger,
			IOkDialogService okDialogService,
			IFoundationManager manager,
			IWakeLockService wakeLockService) 
			:base()
        {
			_okDialogService = okDialogService;
            _messenger = messenger;
            ViewModel = viewModel;
            _accountService = accountService;
            _navigationService = navigationService;
			_foundation = manager;
			_wakeLockService = wakeLockService;
        }

		/// <summary>
		/// Android creates activities through a parameterless constructor, so the container is
		/// bootstrapped here if needed, before the locator lookups below.
		/// </summary>
		public RemoteModeActivity()
		{
			if (!Bootstrapper.IsInitialized)
            {
				System.Console.WriteLine($"BootstrapperDebug {GetType()}.RemoteModeActivity about to call BootStrapper.Run at {System.DateTime.Now}  [H]");
                new Bootstrapper().Run();
			}
			RemoteModeActivityHack 
			(
				viewModel               : ServiceLocator.Current.GetInstance<RemoteModeViewModel>(),
                accountService          : ServiceLocator.Current.GetInstance<IAccountService>(),
                navigationService       : ServiceLocator.Current.GetInstance<INavigationService>(),
                messenger               : ServiceLocator.Current.GetInstance<GalaSoft.MvvmLight.Messaging.IMessenger>(),
                okDialogService         : ServiceLocator.Current.GetInstance<IOkDialogService>(),
                manager                 : ServiceLocator.Current.GetInstance<IFoundationManager>(),
                wakeLockService         : ServiceLocator.Current.GetInstance<IWakeLockService>()
            );
        }

        /// <summary>
        /// Makes the same assignments as the injecting constructor. Its final line replaces the
        /// wake lock service with the locator's instance.
        /// </summary>
        private void RemoteModeActivityHack
		(
			RemoteModeViewModel viewModel,
            IAccountService accountService,
            INavigationService navigationService,
            GalaSoft.MvvmLight.Messaging.IMessenger messenger,
			IOkDialogService okDialogService,
			IFoundationManager manager,
			IWakeLockService wakeLockService
		)
        {
             _okDialogService = okDialogService;
            _messenger = messenger;
            ViewModel = viewModel;
            _accountService = accountService;
            _navigationService = navigationService;
			_foundation = manager;
			_wakeLockService = wakeLockService;
			_wakeLockService = ServiceLocator.Current.GetInstance<IWakeLockService>();
        }

		#endregion

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.remote_mode);

			_mpoViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<RemoteMpoModeViewModel>();
			_singleFiberViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<RemoteSingleFiberModeViewModel>();
			// The fragments are created before the switch is set up, so any fragment swap finds
			// them ready.
			_mpoModeFragment = new RemoteMpoModeFragment(_mpoViewModel);
			_singleFiberModeFragment = new RemoteSingleFiberModeFragment (_singleFiberViewModel);

			// View references come first, because InitializeSwitch dereferences the switch.
			InitializeViewReferences ();
			InitializeDrawer ();
			InitializeSwitch ();


            ActionBar.SetIcon (Resource.Drawable.turboreference_off);
			// Points the shared progress dialog service at this activity so its dialogs attach
			// here.
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IProgressDialogService> ().SetContext (this);
            
            // Only requests the lock under a tag; acquiring it is left to OnResume.
            _lock = _wakeLockService.RequestLock("turbo_remote_mode");
            _logger.Info("RemoteModeActivity.OnCreate() Successfully Initialized");
        }

		protected override void OnResume ()
		{
			base.OnResume ();
			// The handler is attached on each resume and removed on each pause, which keeps
			// exactly one subscription while the screen is active.
			SetEventHandlers ();
            ViewModel.Init();
			SetBindings ();


			// Shows the fragment that matches the switch; since the switch starts unchecked, the
			// first resume shows single fiber.
			SetTestMode (_isMpoSwitch.Checked);
			RegisterAppMessages ();

            System.Console.WriteLine("RemoteModeActivity.OnResume() Successfully loaded.");            


			_foundation.AddOnInterfaceNotification(
				GeminiDevices.IMPOSwitch,
				OnMpoSwitchDetectedStatusChanged
			);

            // Acquires only when not already held, because the lock survives pause and a later
            // resume would otherwise acquire it again.
            if (_lock != null && !_lock.IsHeld())
            {
                _lock.Acquire();
                _logger.Debug("RemoteModeActivity.OnResume() lock acquired");
            }
        }

		protected override void OnPause ()
		{
			base.OnPause ();

			// Undoes each registration made in OnResume, so messages and device events stop
			// reaching a paused screen.
			UnSetEventHandlers ();
			UnSetBindings ();
			UnregisterAppMessages ();
            System.Console.WriteLine("RemoteModeActivity.OnPause() Successfully unloaded.");

			_foundation.RemoveOnInterfaceNotification(
				GeminiDevices.IMPOSwitch,
			    OnMpoSwitchDetectedStatusChanged
			);
		}


		/// <summary>
		/// Drops every registration for each of the three message types that RegisterAppMessages
		/// added.
		/// </summary>
		private void UnregisterAppMessages()
		{
			_messenger.Unregister<MpoDeviceNotFoundMessage> (this);
			_messenger.Unregister<LoadEngineCompletedMessage> (this);
			_messenger.Unregister<OLTSDeviceConnectionChangedMessage> (this);
		}

		private void RegisterAppMessages ()
		{
			_messenger.Register<MpoDeviceNotFoundMessage> (this, HandleMpoNotFound);
			_messenger.Register<LoadEngineCompletedMessage> (this, HandleEngineLoadedCompleted);
			_messenger.Register<OLTSDeviceConnectionChangedMessage> (this, OnOltsDeviceConnectionChanged);
		}
		private void InitializeViewReferences ()
		{
			// The switch is found under the ManualModeSwitch id.
			_isMpoSwitch = FindViewById<Switch>(Resource.Id.ManualModeSwitch);
		}

		/// <summary>
		/// Runs in OnCreate, before the CheckedChange handler exists, so setting Checked here does
		/// not call ChangeModes.
		/// </summary>
		private void InitializeSwitch ()
		{
			_isMpoSwitch.TextOn = string.Empty;
			_isMpoSwitch.TextOff = string.Empty;
			_isMpoSwitch.Checked = false;
		}
		
		#region Drawer Methods
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			return _drawerHelper.HandleSelection(item);
		}

		private void InitializeDrawer ()
		{
			_drawerHelper = new GeminiDrawerHelper(this, _accountService, _navigationService,
				CommonServiceLocator.ServiceLocator.Current.GetInstance<ILoginViewModel>(),
				CommonServiceLocator.ServiceLocator.Current.GetInstance<IVersionService>());
			
			// Login and logout are hidden from this screen's drawer.
			_drawerHelper.HideOptionById (Resource.String.Menu_Login);
			_drawerHelper.HideOptionById (Resource.String.Menu_Logout);
		}

		protected override void OnPostCreate (Bundle savedInstanceState)
		{
			base.OnPostCreate (savedInstanceState);
			// Brings the drawer toggle in step with the drawer after state restore.
			_drawerHelper.SyncDrawerState ();
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			_drawerHelper.OnConfigurationChanged (newConfig);
		}
		#endregion

		/// <summary>
		/// IsMpo is set before the checks. If the OLTS device is not ready or no MPO device
		/// answers, an error dialog opens, and its OK unchecks the switch. That fires this handler
		/// again with false, so IsMpo becomes false and the single-fiber fragment is shown.
		/// </summary>
		private async void ChangeModes (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			ViewModel.IsMpo = e.IsChecked;

			if (ViewModel.IsMpo)
			{
				// check if olts ready
				if (!ViewModel.IsOltsDeviceReady)
				{
					var msg = GetString(Resource.String.olts_not_connected_message);
					var title = GetString(Resource.String.are_you_there);

					ShowError(msg, title, () =>
					{
						_isMpoSwitch.Checked = false;
						_isMpoSwitch.Enabled = true;
					});
					return;
				}

				// check if mpo device if any is connected
				if (!await ViewModel.IsMpoDeviceConnected())
				{
					var msg = GetString(Resource.String.mpo_device_not_found_message);
					var title = GetString(Resource.String.mpo_device_not_found_title);

					ShowError(msg, title, () =>
					{
						_isMpoSwitch.Checked = false;
						_isMpoSwitch.Enabled = true;
					});
					return;
				}

                SetMpoFiberMode ();
			}
			else
			{
                SetSingleFiberMode ();
			}
		}

		#region Bindings
		private void SetBindings ()
            {
			// Creates an empty list, so UnSetBindings has nothing to detach.
			_bindings = new List<GalaSoft.MvvmLight.Helpers.Binding>();
		}

		private void UnSetBindings ()
		{
			// Null when the list was already released or never created, so a pause before any
			// resume is handled.
			if (_bindings == null)
			{
				return;
			}

			_bindings.ForEach (bind => 
				{
					bind.Detach();
				});
			_bindings.Clear ();
			_bindings = null;
		}
		#endregion

		#region Event Handlers
		private void SetEventHandlers ()
		{
            _isMpoSwitch.CheckedChange += ChangeModes;
        }

		private void UnSetEventHandlers ()
		{
            _isMpoSwitch.CheckedChange -= ChangeModes;
		}
		#endregion

        #region Methods
        /// <summary>
        /// Replaces whatever is in the switch_fragment container. CommitAllowingStateLoss lets the
        /// commit go through even after state has been saved. A failure is sent to the error
        /// reporting client when one exists, and its message is shown in a dialog whose OK does
        /// nothing.
        /// </summary>
        private void SwapFragmentByTag(BaseFragment instance)
        {
            try
            {
                SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.switch_fragment, instance)
                .CommitAllowingStateLoss();
            }
            catch (System.Exception e)
            {
                if (RaygunClient.Current != null)
                {
                    RaygunClient.Current.Send(e);
                }

				_okDialogService.ShowDialog ("Error", e.Message, () => 
				{ 
				
				});
            }
        }

        private void SetMpoFiberMode()
        {
			SwapFragmentByTag(_mpoModeFragment);
        }

        private void SetSingleFiberMode()
        {
            SwapFragmentByTag(_singleFiberModeFragment);
        }

		/// <summary>
		/// Unchecking the switch fires ChangeModes, which returns the screen to single-fiber mode.
		/// </summary>
		private void HandleMpoNotFound(MpoDeviceNotFoundMessage message)
		{
			var msg = GetString(Resource.String.mpo_device_not_found_message);
			var title = GetString(Resource.String.mpo_device_not_found_title);

			ShowError (msg, title, () =>
			{
				_isMpoSwitch.Checked = false;
			});
		}

		private void HandleEngineLoadedCompleted(LoadEngineCompletedMessage message)
		{
		}
		#endregion

		#region Helper Methods
		private void ShowError(string title, string msg, System.Action actionOk)
		{
			// Built on the UI thread because callers include messenger and device callbacks. The
			// dialog is not cancelable, so only the button closes it and runs the optional action.
			RunOnUiThread(() => new Android.App.AlertDialog.Builder(this)
				.SetTitle(title)
				.SetMessage(msg)
				.SetCancelable(false)
				.SetNegativeButton(Resource.String.ok, delegate
				{
					if (actionOk != null)
					{
						actionOk();
					}
				})
				.Create().Show());
		}

		private void SetTestMode (bool isMpo)
		{
            if(isMpo)
            {
                SetMpoFiberMode();
            }
            else
            {
                SetSingleFiberMode();
            }
		}
		#endregion

		#region Events Handlers
		/// <summary>
		/// Only removal (created false) is acted on; a newly detected switch is ignored.
		/// </summary>
		private void OnMpoSwitchDetectedStatusChanged(string id, string address, int port, bool created)
		{
			if (!created)
			{
				OnMpoSwitchRemoved();
			}
		}

		private void OnMpoSwitchRemoved()
		{
			RunOnUiThread(() =>
			{
				// Acts only when MPO is on, leaving both the switch and the fragment in
				// single-fiber mode.
				if (_isMpoSwitch.Checked)
				{
					_isMpoSwitch.Checked = false;
					SetTestMode (false);
				}
			});
		}

		private void OnOltsDeviceConnectionChanged(OLTSDeviceConnectionChangedMessage msj)
		{
			// Runs only when the OLTS device disconnects while MPO is on: a progress message shows
			// for 2000 ms, then the switch is unchecked and the progress is dismissed.
			if (!msj.Connected && _isMpoSwitch.Checked)
			{
				//Need to show a message that OLTS Is not connected.
				RunOnUiThread(async () =>
				{
					var msg = GetString(Resource.String.manual_battery_bad);
					ViewModel.ShowProgress(msg);
					await Task.Delay(2000);
					_isMpoSwitch.Checked = false;
					ViewModel.DismissProgress();
				});
			}
			
		}
		#endregion

		protected override void OnDestroy ()
		{
            // The lock is released only if held, so a lock that was never acquired is left
            // untouched.
            if (_lock != null && _lock.IsHeld())
            {
                _lock.Release();
                _logger.Debug("RemoteModeActivity.OnDestroy() lock released");
            }
            base.OnDestroy();
		}
	}
}
