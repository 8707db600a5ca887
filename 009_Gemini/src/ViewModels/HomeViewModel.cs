/*
 * Backs the home screen: it mirrors cloud and network connection state from
 * CloudConnectionStateService, tracks whether an upgrade notice should show, and builds the
 * no-network and upgrade dialogs. Two messenger subscriptions made in the constructor keep it
 * current. A connection change re-notifies CloudConnectionState, and an upgrade-complete message
 * sets the data-loss flag and turns the upgrade notice on. Sign-out and login navigation pass
 * straight to the account service and the login view model.
 */
using Android.App;
using Android.Content;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Models;
using Gemini.Providers;
using Gemini.Services;
using Gemini.Shared;
using System.IO;
using LANLADOR.AppShell.Services.Interfaces;
using Console = System.Console;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;

namespace Gemini.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {

        private readonly CloudConnectionStateService _cloudConnectionStateService;
        private readonly IMessenger _messenger;

        private readonly IAccountService _accountService;
        private ILogger _logger;
        private ILoginViewModel _loginViewModel;

        /// <summary>
        /// The upgrade flags are first copied from DatabaseHelper, so an upgrade that finished
        /// before this screen was created still shows. The AppUpgradeCompleteMessage handler covers
        /// an upgrade that completes later, setting ShowUpgradeInfo to true whatever its current
        /// value.
        /// </summary>
        public HomeViewModel(CloudConnectionStateService cloudConnectionStateService, 
                             IMessenger messenger,
                             IAccountService accountService,
                             ILogger logger,
                             ILoginViewModel loginViewModel)
        {
            _messenger = messenger;
            _accountService = accountService;
            _logger = logger;
            _loginViewModel = loginViewModel;

            _cloudConnectionStateService = cloudConnectionStateService;
            _messenger.Register<CloudConnectStateChangedMessage>(this, msg => HandleCloudConnectionStateChanged());

            UserDataLossRiskDuringUpgrade = DatabaseHelper.UserDataLossRiskDuringUpgrade;
            ShowUpgradeInfo = DatabaseHelper.AppUpgradePerformed; //Only the case if the app was upgraded since startup AND this screen was initiated

            _messenger.Register<AppUpgradeCompleteMessage>(this,
                msg =>
                {
                    UserDataLossRiskDuringUpgrade = msg.UserDataLossRisk;
                    ShowUpgradeInfo = true;
                    _logger.Information($"Homescreen detected an app upgrade that was completed at {msg.UpgradeCompleteTime}");
                }
                );
        }

        /// <summary>
        /// Reads through to the service on every get rather than caching, so the change message
        /// only has to raise the notification.
        /// </summary>
        public CloudConnectionStateEnum CloudConnectionState
        {
            get { return _cloudConnectionStateService.ConnectionState; }
        }

        public NetworkStateEnum NetworkConnectionState
        {
            get { return _cloudConnectionStateService.NetworkState; }
        }

        /// <summary>
        /// Only CloudConnectionState is re-raised here. NetworkConnectionState is also read live
        /// from the service but gets no notification from this handler.
        /// </summary>
        private void HandleCloudConnectionStateChanged()
        {
            RaisePropertyChanged("CloudConnectionState");
        }


        /// <summary>
        /// Shows a cancelable no-internet notice with no buttons, which the user closes by
        /// cancelling it, for example with back.
        /// </summary>
        public void TellUserToConnectToNetwork(Activity context)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle(context.Resources.GetText(Resource.String.welcome_no_internet_dialog_title));
            alert.SetMessage(context.Resources.GetText(Resource.String.welcome_no_internet_dialog_message));
            alert.SetCancelable(true);
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Picks one of three messages: the error text when DatabaseHelper reports an upgrade
        /// error, and otherwise the data-loss or no-data-loss text chosen by
        /// UserDataLossRiskDuringUpgrade. The dialog is not cancelable, so the user closes it with
        /// the OK button. That button clears ShowUpgradeInfo, which stays false until another
        /// AppUpgradeCompleteMessage sets it again.
        /// </summary>
        public void DisplayUpgradeInstructionsDialog(Activity context)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle(context.GetString(Resource.String.attention_required));
            
            if (!DatabaseHelper.UpgradeErrorEncountered)
            {
                alert.SetMessage(UserDataLossRiskDuringUpgrade ?
                    context.GetString(Resource.String.homepage_upgrade_with_data_loss_risk)
                    : context.GetString(Resource.String.homepage_upgrade_with_no_data_loss_risk));
            }
            else
            {
                alert.SetMessage(context.GetString(Resource.String.homepage_upgrade_error_detected));
            }

            alert.SetPositiveButton(context.GetString(Resource.String.okay_btn_txt), (dialogSender, args) =>
            {
                ShowUpgradeInfo = false;
                alert.Dispose();
            });
            alert.SetCancelable(false);
            alert.Show();
        }

        public void ShowMitetoLoginScreen(Activity context)
        {
            _loginViewModel.ShowLoginPage(context);
        }


        internal void SignOut()
        {
            _accountService.SignOut();
        }

        public bool ShowUpgradeInfo { get { return _showUpgradeInfo; } set { if (_showUpgradeInfo == value) return; _showUpgradeInfo = value; RaisePropertyChanged(nameof(ShowUpgradeInfo)); } }

        public bool UserDataLossRiskDuringUpgrade { get { return _userDataLossRiskDuringUpgrade; } set { if (_userDataLossRiskDuringUpgrade == value) return; _userDataLossRiskDuringUpgrade = value; RaisePropertyChanged(nameof(UserDataLossRiskDuringUpgrade)); } }

        /// <summary>
        /// ShowMitetoLogin and ShowRogueConnectScreen both start true from their field
        /// initializers.
        /// </summary>
        public bool ShowMitetoLogin { get { return _showMitetoLogin; } set { if (_showMitetoLogin == value) return; _showMitetoLogin = value; RaisePropertyChanged(nameof(ShowMitetoLogin)); } }

        public bool ShowRogueConnectScreen { get { return _showRogueConnect; } set { if (_showRogueConnect == value) return; _showRogueConnect = value; RaisePropertyChanged(nameof(ShowRogueConnectScreen)); } }


        bool _showUpgradeInfo;
        bool _userDataLossRiskDuringUpgrade;

        bool _showMitetoLogin = true;

        bool _showRogueConnect = true;

    }
}
