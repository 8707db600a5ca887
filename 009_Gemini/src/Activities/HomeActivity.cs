using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Android.Locations;
using System.Linq;
using Android.Nfc;
using CommonServiceLocator;
using Java.Interop;
using Java.Util;
using System.Runtime;
using Gemini.ViewModels;
using Gemini.Shared;
using Gemini.Providers;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Android.Runtime;
using Gemini.Services;
using Android.Support.V4.App;
using LANLADOR.AppShell.Kernel;
using LANLADOR.AppShell.Views.Android.Support.V4.App.Dialogs;
using GalaSoft.MvvmLight.Views;
using Android.Hardware;
using Gemini.Shared.Exceptions;
using Mindscape.Raygun4Net;
using Gemini.Alerts;
using LANLADOR.Foundation.Common;
using Gemini.Playground;
using Newtonsoft.Json;
using LANLADOR.RoguePlatform.CoreServices.Interfaces;
using Gemini.Services.SecurityServices;
using Plugin.Connectivity;
using Gemini.Droid.BroadcastReceivers;
using Xamarin.Essentials;
using LANLADOR.Foundation.Android.Common;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;

namespace Gemini.Activities
{
	/// <summary>
	/// Home screen. Opens the feature screens, shows the cloud sign-in state, and reacts to view
	/// model flags for the sign-in, upgrade and device-select screens.
	/// </summary>
	[Activity (Label = "Home", Theme = "@style/Gemini", ScreenOrientation = ScreenOrientation.Portrait)]
	public class HomeActivity : BaseFragmentActivity
	{
		#region Fields
		private ImageView 			_cloudConnectionImageView;
		private TextView 			_cloudConnectionTextView;

		IRogueDeviceSupportService	_rogueDeviceService;
		ILoginViewModel 			_loginViewModel;
		RogueSelectViewModel        _rogueSelectViewModel;
		private IPreferencesService _preferences;

		//Items that are data bound
		List<GalaSoft.MvvmLight.Helpers.Binding> _bindings;
		#endregion

		#region Properties
		public HomeViewModel 			ViewModel 	{ get; set; }
		#endregion

		#region BaseActivity Methods
		/// <summary>
		/// Services are resolved here rather than in OnCreate. UpdateCloudState and the bindings
		/// read ViewModel, so it must be set before either runs.
		/// </summary>
		protected override void InjectDependenciesAndInitialiseData ()
		{
			base.InjectDependenciesAndInitialiseData ();
			ViewModel           		= ServiceLocator.Current.GetInstance<HomeViewModel>();
			_rogueDeviceService 		= ServiceLocator.Current.GetInstance<IRogueDeviceSupportService> ();
			_rogueSelectViewModel 		= ServiceLocator.Current.GetInstance<RogueSelectViewModel> ();
			_preferences                = ServiceLocator.Current.GetInstance<IPreferencesService>();
		}

		protected override void OnCreate (Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.home_page);

			//Register to receive messages from the ViewModel
			_messenger.Register<CloudConnectStateChangedMessage>(this, msg =>
			{
				// Messages can arrive off the UI thread, so UpdateCloudState marshals its own view
				// updates.
				UpdateCloudState();
			});

			// Board header
			_cloudConnectionImageView = FindViewById<ImageView>(Resource.Id.cloud_status_image);
			// Both views must be assigned before any UpdateCloudState call, since that method
			// writes to them inside RunOnUiThread.
			_cloudConnectionTextView  = FindViewById<TextView>(Resource.Id.cloud_status_text);

			// fire and forget. Just watch for messages from the turbo login view model
			_turboLoginViewModel.HandleFailedAutoLogin (this);

            _logger.Info($"{GetType ()}.OnCreate about to register for RegisterForNotificationsFailedMessage ");

            _loginViewModel = ServiceLocator.Current.GetInstance<ILoginViewModel>();
            _messenger.Register<RegisterForNotificationsFailedMessage> (this, msg => 
            {
                _logger.Info($"{GetType ()}.OnCreate message action received {msg}");
                _turboLoginViewModel.HandleFailedRegisterForNotifications (this);
            });

			ObtainRequiredPermissions ();
			SetBindings ();
            // Touching the property forces the writable database to open while the home screen
            // starts. The result is deliberately discarded.
            var _ = DatabaseHelper.CurrentWritableDatabase;
        }

		protected override void OnResume ()
		{
			base.OnResume ();
			// This is repeated on every resume, not only in OnCreate. A failed notification
			// registration is then reported again whenever the user comes back to the home screen.
			_turboLoginViewModel.HandleFailedRegisterForNotifications (this);
			UpdateCloudState();
        }

		public override void OnBackPressed ()
		{
			// When home is the root of the task, the whole task is sent to the background.
			// Finishing would destroy the root activity.
			if (IsTaskRoot) 
			{
				MoveTaskToBack(true);
			} 
			else 
			{
				Finish ();
			}
		}

		[Export]
		public void OnProjectSelected (View view)
		{
            StartActivity (typeof(ProjectListActivity));
		}

		[Export]
		public void OnSetupSelected (View view)
		{
            StartActivity (typeof(TestSetupListActivity));
		}

		[Export]
		public void OnLimitsSelected (View view)
		{
            StartActivity (typeof(LimitListActivity));
		}

		[Export]
		public void OnManualModeSelected (View view)
		{
            StartActivity (typeof(ManualModeActivity));
		}

		[Export]
		public void OnRemoteModeSelected (View view)
		{
            StartActivity (typeof(RemoteModeActivity));
		}

		[Export]
		public void OnReferenceSelected (View view)
		{
            StartActivity (typeof(ReferencingActivity));
		}

      
		[Export]
		public void OnResultsSelected (View view)
		{
            StartActivity (typeof(ProjectListActivity));
		}

		[Export]
		public void OnReportingSelected (View view)
		{
		}

		[Export]
		public void OnHelpSelected (View view)
		{
            StartActivity (typeof(HelpActivity));
		}

		[Export]
		public void OnAboutSelected (View view)
		{
			StartActivity (typeof(PreferenceActivity));
		}

		[Export]
		public void OnDebugMPOSelected (View view)
		{
			StartActivity (typeof(DebugMPOSwitch));
		}

        [Export]
        public void OnShareResultsSelected(View view)
        {
            StartActivity(typeof(ShareResultsActivity));
        }

        /// <summary>
        /// Requires a network first. With one, the action depends on the state: not logged in opens
        /// sign-in, in progress shows a toast, logged in offers sync and then signs out. Waiting
        /// for network does nothing.
        /// </summary>
        [Export]
        public async void OnTouchCloudButtonAsync(View view)
        {
            // if no network available, menu should tell user they need one
            if (ViewModel.NetworkConnectionState != NetworkStateEnum.NetworkAvailable)
            {
                ViewModel.TellUserToConnectToNetwork(this);
                return;
            }

            // initiate miteto logout or inform of statuses when requesting a login
            switch (ViewModel.CloudConnectionState)
            {
                case CloudConnectionStateEnum.Offline:
                    // next screen will present miteto login page
                    ViewModel.ShowMitetoLoginScreen(this);
                    break;

                case CloudConnectionStateEnum.LoggingOut:
                    Toast.MakeText(this, Resource.String.login_in_progress_message, ToastLength.Long).Show();
                    break;

                case CloudConnectionStateEnum.Online:
                    // Sign-out is the default. Only the sync dialog can veto it, and it is asked
                    // only when VerifySyncBeforeLogout returns true.
                    var doLogout = true;
                    if (await _logoutViewModel.VerifySyncBeforeLogout(this))
                    {
                        doLogout = await _logoutViewModel.ShowSyncOnLogoutDialog(this);
                    }

                    if (doLogout)
                    {
                        MiteToAccountService.SignOut();
                    }
                    break;
            }
        }

		/// <summary>
		/// Maps the cloud state to the label, icon, transparency and enabled flag. Then, on
		/// sign-out or network loss, it may bring home back to the front.
		/// </summary>
		private void UpdateCloudState()
		{
		    // These defaults apply to any state not listed in the switch: signed-in icon, full
		    // opacity, enabled, and an empty label.
		    var signedIn = true;
		    var enableCloudConnect = true;
		    var imageAlpha = 255;
            var cloudConnectionStatus = "";
	    
			switch (ViewModel.CloudConnectionState)
			{
				case CloudConnectionStateEnum.Paused:
					cloudConnectionStatus = GetString(Resource.String.waiting_for_network);
                    enableCloudConnect = false;
				    // An alpha of 122 on the 0–255 scale draws the icon at about half opacity.
				    // Together with disabling it, this marks the cloud button as unavailable.
				    imageAlpha = 122;
                    break;

				case CloudConnectionStateEnum.Offline:
					cloudConnectionStatus = GetString(Resource.String.cloud_not_connected);
				    signedIn = false;
                    break;

				case CloudConnectionStateEnum.Online:
					cloudConnectionStatus = GetString(Resource.String.cloud_connected);
                    break;

			    case CloudConnectionStateEnum.LoggingOut:
			        // Login in progress reuses the connected label and the "on" icon. It differs
			        // from logged in only by being dimmed and disabled.
			        cloudConnectionStatus = GetString(Resource.String.cloud_connected);
			        enableCloudConnect = false;
			        imageAlpha = 122;
			        break;
			}
	        
        

			RunOnUiThread(() =>
				{
					_cloudConnectionTextView.Text = cloudConnectionStatus;
				    _cloudConnectionImageView.SetImageResource(signedIn ? Resource.Drawable.miteto_small_on :
                        Resource.Drawable.miteto_small_off);
				    _cloudConnectionImageView.ImageAlpha = imageAlpha;
				    _cloudConnectionImageView.Enabled = enableCloudConnect;
                });

		    // these screens do not allow servicing miteto responses
            // if we have lost connection lets get back to home
            if (ViewModel.CloudConnectionState == CloudConnectionStateEnum.Offline || 
		        ViewModel.CloudConnectionState == CloudConnectionStateEnum.Paused)
		    {
		        // The redirect only happens while one of these screens is in front. From any other
		        // current activity, the method returns here.
		        if (!(BaseFragmentActivity.CurrentFragmentActivity is ProjectListActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is FiberGroupListActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is TestActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is ResultsActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is LimitListActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is LimitDetailsActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is TestSetupListActivity) &&
		            !(BaseFragmentActivity.CurrentFragmentActivity is TestSetupDetailsActivity))
		        {
		            return;
		        }

		        // only view the screen and continue on if we are not showing the login dialg
		        // this would loop our screens when the turbo login view model comes in with a messages
		        if (_turboLoginViewModel.LoginUiVisible) return;


		        var intent = new Intent();
		        intent.SetClass(BaseContext, typeof(HomeActivity));
		        // ReorderToFront brings the existing HomeActivity instance forward instead of
		        // creating another one.
		        intent.SetFlags(ActivityFlags.ReorderToFront);
				StartActivity(intent);
		    }            
		}

		private void HandleFailedAutomaticLogin(AutoLoginFailedGenericErrorMessage msg)
		{
			_turboLoginViewModel.HandleFailedAutoLogin (this);
		}
		#endregion

		#region Helpers
		protected void ObtainRequiredPermissions ()
		{
			// Runtime permission requests exist only from API 23. Older versions grant the
			// permissions at install time.
			if ((int)Build.VERSION.SdkInt < 23) 
			{
				return;
			}

			// The request is made only when neither storage permission is granted. If either one
			// is already held, nothing is requested.
			if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Permission.Granted &&
				PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted)
			{
				string[] PERMISSIONS = { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };

				RequestPermissions(PERMISSIONS, 1);
			}
		}

        /// <summary>
        /// Each binding fires its handler whenever the view model property changes. The list is
        /// kept so OnDestroy can detach them all.
        /// </summary>
        private void SetBindings ()
		{
			_bindings = new List<GalaSoft.MvvmLight.Helpers.Binding>();

			_bindings.Add(this.SetBinding (()=> ViewModel.ShowMitetoLogin).WhenSourceChanges (()=>
					{
						ShowMitetoLogin();
					}));
			_bindings.Add(this.SetBinding (()=> ViewModel.ShowUpgradeInfo).WhenSourceChanges (()=>
					{
						HandleAppUpgrade();
					}));
            _bindings.Add(this.SetBinding(() => ViewModel.ShowRogueConnectScreen).WhenSourceChanges(() =>
                {
					    ShowRogueConnectScreen();
				    }));
            
		}

        private void ShowMitetoLogin ()
		{
			if (ViewModel.ShowMitetoLogin 
				&& ViewModel.CloudConnectionState ==  CloudConnectionStateEnum.Offline
				&& ViewModel.NetworkConnectionState == NetworkStateEnum.NetworkAvailable)
			{
				ViewModel.ShowMitetoLoginScreen(this);
				// The flag is cleared after showing the screen, so later change notifications do
				// not open sign-in again.
				ViewModel.ShowMitetoLogin = false;
			}
		}

		private void HandleAppUpgrade ()
		{
			if (ViewModel.ShowUpgradeInfo)
			{
				ViewModel.DisplayUpgradeInstructionsDialog (this);
			}
		}
        private void ShowRogueConnectScreen()
        {
            if (ViewModel.ShowRogueConnectScreen && 
				!_rogueDeviceService.IsDeviceConnected &&
				_rogueSelectViewModel.LookingForRogueConnection
				&& this._preferences.GetShowRogueSelectAtAppStartup() == true)
            {
                _rogueSelectViewModel.AutoRogueConnectionScreenVisible = true;
                StartActivity(typeof(RogueSelectActivity));
				// The flag is cleared so the device-select screen opens only once per request.
				ViewModel.ShowRogueConnectScreen = false;
            }
        }
		#endregion

		#region Overrides
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			// This assumes SetBindings ran in OnCreate. If it did not, _bindings is null here.
			foreach (var b in _bindings)
			{
				b.Detach ();
			}
		}
		#endregion;
	}
}
