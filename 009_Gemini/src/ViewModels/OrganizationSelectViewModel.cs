/*
 * Lets the user pick one of the account's organizations and reports the outcome through the
 * messenger. Init must load Items from the account service before SelectOrganization runs. The
 * selection is looked up in Items by Id. A match becomes the current organization and a success
 * message is sent; a missing list or no match signs the user out and sends a failure message.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Services;
using Gemini.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.ViewModels
{
    public class OrganizationSelectViewModel : GeminiViewModelBase
    {
        private readonly IAccountService _accountService;
        private readonly IMessenger _messenger;
        private readonly ILogger _logger;
        
        private List<Organization> _items;
        private Organization _itemSelected;

        public List<Organization> Items
        {
            get { return _items; }
            private set
            {
                if (Equals(_items, value))
                    return;

                _items = value;
                OnPropertyChanged(() => Items);
            }
        }

        public Organization ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (Equals(_itemSelected, value))
                    return;

                _itemSelected = value;
                // OrganizationId and OrganizationName are derived from ItemSelected, so their
                // changes are announced here together with it.
                OnPropertyChanged(() => OrganizationId);
                OnPropertyChanged(() => OrganizationName);
                OnPropertyChanged(() => ItemSelected);
            }
        }

        public string OrganizationId
        {
            // Null when nothing is selected.
            get { return ItemSelected?.Id; }
        }

        public string OrganizationName
        {
            get { return ItemSelected?.Name; }
        }

        private RelayCommand _selectCommand;
        public RelayCommand SelectCommand
        {
            get => _selectCommand;
            set
            {
                if (Equals(_selectCommand, value))
                    return;

                _selectCommand = value;
                OnPropertyChanged(() => SelectCommand);
            }
        }

        public OrganizationSelectViewModel(IAccountService accountservice, IMessenger messenger, IPreferencesService preferencesService, ILogger logger)
        {
            _logger = logger;
            _accountService = accountservice;
            _messenger = messenger;
            SelectCommand = new RelayCommand(SelectOrganization, false);
        }

        public void SelectOrganization()
        {
            // If Init has not run there is nothing to select from, so this counts as an invalid
            // selection and signs the user out.
            if (Items == null)
            {
                NotValidSelection();
                return;
            }

            // Matching by Id means ItemSelected need not be the same object as an entry in Items.
            // With nothing selected the Id is null, and only an entry whose Id is null would
            // match.
            var orgSelected = Items.FirstOrDefault(a => a.Id == OrganizationId);

            if (orgSelected == null)
            {
                NotValidSelection();
                return;
            }

            // The account service's current organization is read here, before
            // SetCurrentOrganization changes it.
            _logger.Info("User selecting organization {0} {1}", _accountService.CurrentOrganizationId, _accountService.CurrentOrganizationName, orgSelected.Id, orgSelected.Name);
            _accountService.SetCurrentOrganization(orgSelected);
            // Sent after the organization is set, so receivers see the new one.
            _messenger.Send(new OrganizationSelectCompletedMessage(true));
        }

        public void Init()
        {
            Items = _accountService.Organizations;
        }

        private void NotValidSelection()
        {
            // Sign-out happens before the failure message is sent.
            _accountService.SignOut();
            _messenger.Send(new OrganizationSelectCompletedMessage(false));
        }
    }
}
