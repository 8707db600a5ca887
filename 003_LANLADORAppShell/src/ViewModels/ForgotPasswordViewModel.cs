/*
 * View model for a password reset form that sends a reset request for the entered email address.
 * SendCommand runs OnSendCommand, which shows a spinner dialog created once in the constructor,
 * awaits SendPasswordReset, then always closes the dialog and shows a success or failure toast.
 * The _sending flag drops repeated taps while a request is in flight. Initialize and Uninitialize
 * call Activated and Deactivated, which reset the flag and set or clear the email.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.AppShell.Views.XamarinForms.ViewModels;
using GalaSoft.MvvmLight.Command;

namespace LANLADOR.AppShell.ViewModels
{
	public class ForgotPasswordViewModel : FodyBaseViewModel, IForgotPasswordViewModel
	{
		#region Static/Const

		#endregion

		#region Fields

		private readonly IAccountOperation _accountOperation;
		private readonly IProgressDialogService _progressDialogService;
		private readonly IProgressDialogViewModel _dialog;
		private readonly IToastNotificationService _toast;
		/// <summary>
		/// Set for the length of one send so overlapping command invocations return immediately.
		/// </summary>
		private bool _sending;
		#endregion

		#region Properties

		public string EmailAddress
		{
			get	{ return emailAddress; }
			set
			{
				if (string.Equals(emailAddress,value))
				{
					return;
				}
				emailAddress = value;
				OnPropertyChanged(()=>EmailAddress);
			}
		}

		public ICommand SendCommand
		{
			get	{ return sendCommand; }
			set
			{
				if (Equals(sendCommand, value))
				{
					return;
				}
				sendCommand = value;
				OnPropertyChanged(()=>SendCommand);
			}
		}

		ILogger IBaseViewModel.Logger => Logger;

	    INavigationService IBaseViewModel.NavigationService => NavigationService;

		#endregion

		#region Ctor

		public ForgotPasswordViewModel(ILogger logger,
			IAccountOperation accountOperation,
			IProgressDialogService progressDialogService,
			IToastNotificationService toast,
			INavigationService navigation)
			: base(logger, navigation)
		{
			_accountOperation = accountOperation;
			_progressDialogService = progressDialogService;
			_toast = toast;

			SendCommand = new RelayCommand(OnSendCommand);
			// The same spinner dialog instance is reused for every send.
			_dialog = _progressDialogService.GetProgressDialog(ProgressMeterType.Spinner);
		}

		#endregion

		#region Methods

		public void Activated(string defaultEmail)
		{
			// A null default becomes an empty string so the bound field never holds null.
			EmailAddress = defaultEmail ?? string.Empty;
			_sending = false;
		}

		public void Deactivated()
		{
			EmailAddress = string.Empty;
			_sending = false;
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Exceptions other than the two caught types still run the finally block, closing the
		/// dialog and showing the failure toast, then escape this async void method.
		/// </summary>
		private async void OnSendCommand()
		{
			if (_sending)
			{
				return;
			}
			_sending = true;
			var result = false;
			try
			{
				// No cancel button and no callback, so the user cannot abort the request from the
				// dialog.
				await _dialog.ShowDialog(Translations.SendingRequest, string.Empty, false, null);
				result = await _accountOperation.SendPasswordReset(EmailAddress);
			}
			catch(AggregateException e)
			{
				Logger.Error($"Aggregate Error trying to reset the password:{e.Flatten()}", null, "OnSendCommand");
				result = false;
			}
			catch (LANLADORApiRequestFailedException e)
			{
				Logger.Error($"Error trying to reset the password:{e}", null, "OnSendCommand");
				result = false;
			}
			finally
			{
				// The dialog is closed before the toast appears, and _sending is cleared last so a
				// new send can only start after both.
				await _dialog.Cancel();
				if (result)
				{
					_toast.Notify(Translations.PasswordResetSent);
				}
				else
				{
					_toast.Notify(Translations.PasswordResetFailed);
				}
				_sending = false;
			}
		}

        #endregion

        public Task Initialize()
        {
            // Passes the current address back in, so it survives re-initialization while _sending
            // is reset.
            Activated(EmailAddress);
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            Deactivated();
            return Extensions.CompletedTask;
        }

	    #region Fields
        private string emailAddress;
        private ICommand sendCommand;
        #endregion

    }
}
