/*
 * Mirrors rogue-carrier connection state into bindable properties. Each
 * RogueCarrierConnectedMessage received through the messenger updates the connected flag and, when
 * present, the carrier information list. The only command navigates to the connect page and does
 * not change this state itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.Components.UI.AppShell.Framework.Models;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class RogueCarrierControlViewModel : BaseViewModel, IRogueCarrierControlViewModel
    {
        private readonly IMessenger _messenger;
        private ICommand _connectToRogueCommand;
        private ObservableCollection<RogueCarrierInformation> _rogueCarrierInformationCollection;
        private bool _isRogueCarrierConnected;

        public RogueCarrierControlViewModel(ILogger logger, INavigationService navigationService,
            IMessenger messenger) : base(logger,
            navigationService)
        {
            ConnectToRogueCommand = new Command(OnConnectToRogue);
            _messenger = messenger;
            _messenger.Register<RogueCarrierConnectedMessage>(this,
                obj =>
                {
                    // The connected flag is copied from every message. The collection is replaced
                    // only when the message carries one, so a message with null information keeps
                    // the previous list even if it reports a disconnect.
                    IsRogueCarrierConnected = obj.IsRogueCarrierConnectedMessage;
                    var rogueCarrierInfoCollection = obj.RogueCarrierInfo;
                    if (rogueCarrierInfoCollection != null)
                    {
                        RogueCarrierInformationCollection = rogueCarrierInfoCollection;
                    }
                });
        }

        public ICommand ConnectToRogueCommand
        {
            get => _connectToRogueCommand;
            set
            {
                if (Equals(_connectToRogueCommand, value))
                    return;
                _connectToRogueCommand = value;
                OnPropertyChanged("ConnectToRogueCommand");
            }
        }

        public bool IsRogueCarrierConnected
        {
            get => _isRogueCarrierConnected;
            set
            {
                if (_isRogueCarrierConnected == value)
                    return;
                _isRogueCarrierConnected = value;
                OnPropertyChanged("IsRogueCarrierConnected");
            }
        }

        public ObservableCollection<RogueCarrierInformation> RogueCarrierInformationCollection
        {
            get => _rogueCarrierInformationCollection;
            set
            {
                // This is a reference comparison, so assigning the same instance raises nothing.
                // Edits made inside that collection reach the view only through the collection's
                // own change events.
                if (Equals(_rogueCarrierInformationCollection, value))
                    return;
                _rogueCarrierInformationCollection = value;
                OnPropertyChanged("RogueCarrierInformationCollection");
            }
        }

        private void OnConnectToRogue()
        {
            try
            {
                NavigationService.NavigateTo(PageKey.ConnectPageUrl);
            }
            catch (Exception ex)
            {
                // A navigation failure is logged with the target page key, and nothing is shown to
                // the user.
                Logger.Exception("Error Navigating to " + PageKey.ConnectPageUrl, ex);
            }

        }
    }
}
