/*
 * Loads the organizations the user can choose from and preselects one from the stored organization
 * id. The list fetched from the web is used first; if that call returns nothing, the locally
 * stored list is used instead. Initialize awaits the whole Refresh, which shows a spinner and sets
 * IsBusy while it runs. An organization is chosen through SelectCommand, or automatically during
 * login when exactly one exists. Choosing one switches to it, records its name in
 * ApplicationConstants, returns to the root page, shows a toast and broadcasts a connectivity
 * message. Load errors are only logged; selection errors are also sent as an ErrorMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class OrganizationViewModel : BaseViewModel, IOrganizationViewModel
    {
        private readonly IProgressDialogService _progressDialogService;
        private readonly IOrganizationBusinessModel _organizationBusinessModel;
        private readonly IToastNotificationService _toastNotificationService;
        private readonly IMessenger _messenger;
        /// <summary>
        /// Obtained once in the constructor and reused by every Refresh. It stays null when no
        /// progress dialog service is supplied, and the show and cancel calls are then skipped.
        /// </summary>
        private readonly IProgressDialogViewModel _progressDialog;
        private ObservableCollection<Organization> _organizations;
        private string _mainText;
        private Organization _selectedOrganization;
        private bool _isLogin;

        public OrganizationViewModel(ILogger logger, INavigationService navigationService,
            IToastNotificationService toastNotificationService,
            IOrganizationBusinessModel organizationBusinessModel, IMessenger messenger,
            IProgressDialogService progressDialogService) : base(logger, navigationService)
        {
            _progressDialogService = progressDialogService;
            _organizationBusinessModel = organizationBusinessModel;
            _toastNotificationService = toastNotificationService;
            _messenger = messenger;
            SelectCommand = new Command(async () => { await SelectOrganization(); });

            _progressDialog = _progressDialogService?.GetProgressDialog(ProgressMeterType.Spinner);
        }

        /// <summary>
        /// When true, Refresh selects the only organization itself instead of waiting for the user.
        /// </summary>
        public bool IsLogin
        {
            set
            {
                if (_isLogin == value) return;

                _isLogin = value;

                OnPropertyChanged(nameof(IsLogin));
            }

            get { return _isLogin; }
        }

        public string MainText
        {
            get { return _mainText; }
            set
            {
                if (string.Equals(_mainText, value, StringComparison.Ordinal)) return;
                _mainText = value;
                OnPropertyChanged(nameof(MainText));
            }
        }

        private ICommand _selectCommand;

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (Equals(_selectCommand, value)) return;

                _selectCommand = value;

                OnPropertyChanged(nameof(SelectCommand));
            }
        }

        public ObservableCollection<Organization> Organizations
        {
            get { return _organizations; }
            set
            {
                if (Equals(_organizations, value)) return;
                _organizations = value;
                OnPropertyChanged(nameof(Organizations));
            }
        }

        public Organization SelectedOrganization
        {
            get { return _selectedOrganization; }
            set
            {
                if (Equals(_selectedOrganization, value)) return;
                _selectedOrganization = value;
                OnPropertyChanged(nameof(SelectedOrganization));
            }
        }

        public async Task Refresh()
        {
            try
            {
                IsBusy = true;
                if (_progressDialog != null)
                {
                    await _progressDialog.ShowDialog(null, Translations.Text_PleaseWait);
                }

                // Clearing first makes bound views show no list while the fetch runs.
                // Organizations stays null if the fetch throws.
                Organizations = null;
                var organizations = await _organizationBusinessModel.GetOrganizationsFromWeb();
                // A null result and an empty result both fall back to the stored list.
                if(organizations != null && organizations.Any())
                    Organizations = new ObservableCollection<Organization>(organizations);
                else
                {
                    var offlineOrganization = await _organizationBusinessModel.GetOrganizations();
                    Organizations = new ObservableCollection<Organization>(offlineOrganization);
                }

                
                // An empty stored id, or the default organization's id, means nothing has been
                // chosen yet: the first entry is preselected and the generic prompt is shown.
                // Otherwise the entry whose Id equals the stored id is selected, and its name is
                // formatted into the prompt.
                if (string.IsNullOrEmpty(ApplicationConstants.SelectedOrganizationId) ||
                    ApplicationConstants.SelectedOrganizationId == Organization.Default.Id)
                {
                    SelectedOrganization = Organizations.FirstOrDefault();
                    MainText = Translations.OrganizationMessage;
                }
                else
                {
                    SelectedOrganization = Organizations.FirstOrDefault(e => e.Id == ApplicationConstants.SelectedOrganizationId);
                    MainText = string.Format(Translations.OrganizationMessageWithOrg, SelectedOrganization.Name);
                }

                // Both conditions are needed: with two or more organizations, or with IsLogin
                // false, the user has to press the select command.
                if (Organizations.Count == 1)
                    if (IsLogin)
                        await SelectOrganization();
            }
            catch (Exception ex)
            {
                // Load errors are logged only; the user is shown no message from here.
                Logger.Exception($"{nameof(OrganizationViewModel)} : Refresh Error ", ex);
            }
            finally
            {
                // Runs on every exit, so IsBusy is cleared and the spinner cancelled even when
                // loading fails.
                IsBusy = false;
                if (_progressDialog != null)
                {
                    await _progressDialog.Cancel();
                }
            }
        }

        #region private functions

        private async Task SelectOrganization()
        {
            try
            {
                // With nothing selected, the command does nothing.
                if (SelectedOrganization != null)
                {
                    // The switch is awaited first. If it throws, the name is not stored, no
                    // navigation happens, and the catch sends an ErrorMessage instead.
                    await _organizationBusinessModel.SwitchToOrganization(SelectedOrganization);
                    string organizationName = SelectedOrganization.Name;

                    ApplicationConstants.SelectedOrganizationName = organizationName;
                    await NavigationService.PopToRoot();

                    _toastNotificationService.Notify(string.Format(Translations.ViewModel_Switching_Toast_Message,
                        organizationName));

                    // Sent last, after navigation and the toast, carrying the organization name
                    // and a null second argument.
                    _messenger.Send(new MitetoConnectivityMessage(organizationName, null));
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"{nameof(OrganizationViewModel)} : SelectOrganization Error ", ex);
                // Errors are reported through the messenger rather than shown here; the message
                // carries the exception, this type, IsGenericError false and the page-error text.
                _messenger?.Send(new ErrorMessage
                {
                    ErrorFrom = GetType(),
                    IsGenericError = false,
                    Exception = ex,
                    Message = Translations.PageErrorMessage,
                    Title = ApplicationConstants.ApplicationName
                });
            }
        }

        #endregion

        public Task Initialize()
        {
            // Initializing is the full load, so a caller awaiting Initialize waits for the fetch,
            // the preselection and any automatic selection.
            return Refresh();
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        ILogger IBaseViewModel.Logger => Logger;

        INavigationService IBaseViewModel.NavigationService => NavigationService;
    }
}
