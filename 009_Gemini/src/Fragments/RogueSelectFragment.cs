/*
 * Drives the screen where the user connects a Rogue device. OnCreate resolves the messenger and
 * view model, subscribes to hardware and Rogue connection messages that surface as toasts, and
 * initialises the view model. While resumed, bindings mirror view-model flags into an error
 * dialog, a non-cancelable progress dialog, a startup checkbox and a message text, and call the
 * host's ExecuteDone when an auto-connect search stops. Pausing detaches the bindings, unhooks the
 * scan button and pauses the view model. OnDestroy removes the pairing handler and the hardware
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.ViewModels;
using System.Linq.Expressions;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Fragment = Android.Support.V4.App.Fragment;
using GalaSoft.MvvmLight.Ioc;
using Constants = Gemini.Models.Constants;
using Android.Net;
using Gemini.Activities;
using Gemini.Shared;

namespace Gemini.Fragments
{
	public class RogueSelectFragment : BaseFragment
	{
		/// <summary>
		/// Package and activity class of the system Bluetooth settings screen, opened from the
		/// error dialog.
		/// </summary>
		readonly string SETTINGS_SCREEN_NAME = "com.android.settings";
		readonly string BLUETOOTH_SETTINGS_SCREEN_NAME = "com.android.settings.bluetooth.BluetoothSettings";

		Dialog _errorDialog;
		ProgressDialog _connectDialog;

		RogueSelectViewModel _viewModel;
		IMessenger _messenger;

		Button _scanToConnectButton;
		List<Binding> _bindings;
		CheckBox _showAtStartupCheckbox;
		TextView _userMessageTextView;

		public RogueSelectViewModel ViewModel
		{
			get { return _viewModel; }
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Any exception here is only logged, so the fragment goes on with whatever was
			// assigned before the failure.
			try
			{
				_messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();

				_messenger.Register<HardwareConnectedMessage>(this, HandleHardwareConnectedMessage);
				_messenger.Register<HardwareDisconnectedMessage>(this, HandleHardwareDisconnectedMessage);
				_messenger.Register<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);
				_messenger.Register<RogueConnectionChangedMessage>(this, RogueConnectionChanged);

				_viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<RogueSelectViewModel>();

				_messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();

				ViewModel.NavigateToPairingScreenEvent += OnNavigateToPairingScreen;

				_viewModel.Init();
			}
			catch (Exception ex)
			{
				Logger.GetLogger().Log("Error setting up the RogueSelectFragment={0}", ex);
			}
		}

		/// <summary>
		/// Toasts must be shown on the UI thread, hence RunOnUiThread; a connection gets a long
		/// toast and a disconnection a short one, both showing the serial number.
		/// </summary>
		private void RogueConnectionChanged(RogueConnectionChangedMessage message)
		{
			try
			{
				if (message.Connected)
					Activity.RunOnUiThread(() => { Toast.MakeText(Activity, string.Format(GetString(Resource.String.rogue_connected), message.SerialNumber), ToastLength.Long).Show(); });
				else
					Activity.RunOnUiThread(() => { Toast.MakeText(Activity, string.Format(GetString(Resource.String.rogue_disconnected), message.SerialNumber), ToastLength.Short).Show(); });
			}
			catch (Exception ex)
			{
				Logger.GetLogger().Log("RogueSelectFragment: Error sending toast message. ", ex);
			}
		}

		void HandleHardwareConnectedMessage(HardwareConnectedMessage message)
		{
			// Messages can arrive while the fragment is detached and Activity is null; they are
			// then dropped.
			if (Activity == null)
				return;
			// Shown only when a device is set and the view model allows success toasts.
			if (message.TheDevice != null && ViewModel.OkToDisplayHardwareSuccess)
			{
				Activity.RunOnUiThread(() =>
				{
					Toast.MakeText(Activity, string.Format(GetString(Resource.String.rogue_connected), message.TheDevice), ToastLength.Short).Show();
				});
			}
		}

		void HandleHardwareDisconnectedMessage(HardwareDisconnectedMessage message)
		{
			if (Activity == null)
				return;

			Activity.RunOnUiThread(() =>
			{
				Toast.MakeText(Activity, string.Format(GetString(Resource.String.rogue_disconnected), message.TheDevice), ToastLength.Short).Show();
			});
		}

		void HandleHardwareConnectionFailedMessage(HardwareConnectionFailedMessage message)
		{
			if (Activity == null)
				return;
			Activity.RunOnUiThread(() =>
			{
				Toast.MakeText(Activity, string.Format(GetString(Resource.String.rogue_connect_error), message.TheDevice), ToastLength.Short).Show();
			});
		}

		/// <summary>
		/// Removes the pairing event handler and the three hardware message subscriptions added in
		/// OnCreate.
		/// </summary>
		public override void OnDestroy()
		{
			ViewModel.NavigateToPairingScreenEvent -= OnNavigateToPairingScreen;

			_messenger.Unregister<HardwareConnectedMessage>(this, HandleHardwareConnectedMessage);
			_messenger.Unregister<HardwareDisconnectedMessage>(this, HandleHardwareDisconnectedMessage);
			_messenger.Unregister<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);

			base.OnDestroy();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_rogue_select, container, false);

			_scanToConnectButton = view.FindViewById<Button>(Resource.Id.rogue_select_scan_to_connect_button);
			_userMessageTextView = view.FindViewById<TextView>(Resource.Id.user_message);
			_showAtStartupCheckbox = view.FindViewById<CheckBox>(Resource.Id.show_at_startup_selector);

			return view;
		}

		/// <summary>
		/// Bindings and the click handler are recreated on every resume and removed on pause, so
		/// they exist only while the fragment is in the foreground.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			_bindings = new List<Binding>();
			SetBindings();
			_scanToConnectButton.Click += ScanToConnectButtonClick;
		}

		public override void OnPause()
		{
			base.OnPause();
			UnSetBindings();
			_scanToConnectButton.Click -= ScanToConnectButtonClick;
			ViewModel.Pause();
		}

		void SetBindings()
		{
			// bind to the viewModel's DisplayConnectError
			//   if true then display error message.
			_bindings.Add(this.SetBinding(() => ViewModel.DisplayConnectError).WhenSourceChanges(() =>
			{
				if (Activity == null)
					return;

				Activity.RunOnUiThread(() =>
				{
					DisplayConnectErrorDialog(ViewModel.DisplayConnectError);
				});
			}));

			// bind to the viewModel's DisplayConnectingDialog
			//   if true then display the connecting dialog
			_bindings.Add(this.SetBinding(() => ViewModel.DisplayConnectingDialog).WhenSourceChanges(() =>
			{
				if (Activity == null)
					return;

				Activity.RunOnUiThread(() =>
				{
					DisplayHideConnectDialog(ViewModel.DisplayConnectingDialog);
				});
			}));

			// Two-way, so the checkbox starts from the view model's value and each toggle writes
			// back to it.
			_bindings.Add(this.SetBinding(() => ViewModel.ShowAutomaticallyAtAppStartup, () => _showAtStartupCheckbox.Checked, BindingMode.TwoWay));

			_bindings.Add(this.SetBinding(() => ViewModel.UserMessage).WhenSourceChanges(() =>
			{
				if (Activity == null)
					return;

				Activity.RunOnUiThread(() => { _userMessageTextView.Text = ViewModel.UserMessage; });
			}));

			// Clearing AutoRogueConnectionScreenVisible before ExecuteDone keeps a later change of
			// the search flag from running it again. If the host is not a RogueSelectActivity, the
			// flag is still cleared and nothing else happens.
			_bindings.Add(this.SetBinding(() => ViewModel.LookingForRogueConnection).WhenSourceChanges(() =>
			{
				// if NOT looking for Rogue connection and we were asked to display the "Connect You Rogue" screen ...
				// ... then close this activity
				if (!ViewModel.LookingForRogueConnection)
				{
					// check the activity isn't null
					if (Activity == null)
						return;

					// check if we are currently displaying the Auto-Connect screen
					if (ViewModel.AutoRogueConnectionScreenVisible)
					{
						// turn off the view
						_viewModel.AutoRogueConnectionScreenVisible = false;

						// launch 'done' code
						(Activity as RogueSelectActivity)?.ExecuteDone();
					}
				}
			}));
		}

		void ScanToConnectButtonClick(object sender, EventArgs e)
		{
			ViewModel.ScanToConnect();
		}

		/// <summary>
		/// The dialog is created lazily and reused for repeated true values; false dismisses it and
		/// drops the reference, so the next error builds a fresh one.
		/// </summary>
		void DisplayConnectErrorDialog(bool display)
		{
			if (!display)
			{
				if (_errorDialog != null)
				{
					_errorDialog.Dismiss();
					_errorDialog = null;
				}
			}
			else
			{
				if (_errorDialog == null)
					_errorDialog = CreateErrorDialog();

				_errorDialog.Show();
			}
		}

		/// <summary>
		/// Also stores the new dialog in _errorDialog itself. OK opens the Bluetooth settings
		/// screen through an explicit component intent, and Cancel only closes the dialog.
		/// </summary>
		Dialog CreateErrorDialog()
		{
			var builder = new AlertDialog.Builder(Activity);
			builder.SetMessage(GetString(Resource.String.rogue_bluetooth_connect_error));
			builder.SetPositiveButton(GetString(Resource.String.ok_button_text), delegate (object sender, DialogClickEventArgs args)
			{
				Intent intent = new Intent(Intent.ActionMain);
				intent.AddCategory(Intent.CategoryLauncher);
				ComponentName comp = new ComponentName(SETTINGS_SCREEN_NAME, BLUETOOTH_SETTINGS_SCREEN_NAME);
				intent.SetComponent(comp);
				StartActivity(intent);
			});
			builder.SetNegativeButton(GetString(Resource.String.cancel_button_text), delegate { });

			_errorDialog = builder.Create();
			return _errorDialog;
		}

		/// <summary>
		/// The same progress dialog is reconfigured on each true value; the user cannot cancel it,
		/// so only the view model's flag turning false hides it.
		/// </summary>
		void DisplayHideConnectDialog(bool display)
		{
			if (!display)
			{
				if (_connectDialog != null)
				{
					_connectDialog.Dismiss();
					_connectDialog = null;
				}
			}
			else
			{
				if (_connectDialog == null)
					_connectDialog = new ProgressDialog(Activity);

				_connectDialog.SetTitle(GetString(Resource.String.connecting_title));
				_connectDialog.SetCancelable(false);
				_connectDialog.SetMessage(GetString(Resource.String.connecting_to_rogue));
				_connectDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
				_connectDialog.Show();
			}
		}

		/// <summary>
		/// Ignored while detached; otherwise starts RogueSelectActivity from the host.
		/// </summary>
		private void OnNavigateToPairingScreen(object sender, EventArgs e)
		{
			if (Activity == null)
				return;
			Activity.StartActivity(typeof(RogueSelectActivity));
		}

		/// <summary>
		/// The null guard makes a second pause harmless; each binding is detached so the view model
		/// no longer updates these views.
		/// </summary>
		void UnSetBindings()
		{
			if (_bindings == null)
				return;
			_bindings.ForEach(bind => { bind.Detach(); });
			_bindings.Clear();
			_bindings = null;
		}
	}
}
