/*
 * Drives the header bar's status indicators: the Miteto sign-in state as text and colour, the
 * Rogue module connection as text and colour, device network loss, and a syncing flag. The
 * constructor seeds each indicator from ApplicationConstants, the Rogue state service and
 * IConnectivity. After that, only messenger messages and the connectivity event change them.
 * Tapping an indicator opens the login or Rogue connect page, and only while that link is down.
 * Initialize and Uninitialize do nothing, so the view model carries its state for its whole
 * lifetime.
 */
using System;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms;
using LANLADOR.AppShell.Views.XamarinForms.Messages;
using LANLADOR.AppShell.Views.XamarinForms.Pages;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.ViewModels.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Plugin.Connectivity.Abstractions;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Messages;
using LANLADOR.RoguePlatform.CoreServices;
using System.Windows.Input;
using System.Threading.Tasks;
using LANLADOR.AppShell.ViewModels;

namespace LANLADOR.AppShell.ViewModels
{
    public class HeaderControlViewModel : BaseViewModel, IHeaderControlViewModel
    {
        private readonly IConnectivity _connectivity;
        private readonly IRogueConnectivityStateService _rogueConnectionStateService;

        /// <summary>
        /// Green shown when the Rogue module is reported present.
        /// </summary>
        public Color RogueModuleConnectedColor { get; } = Color.FromHex("#4eff00");
        /// <summary>
        /// Starts yellow; stays that way when the Rogue status is hidden, because
        /// SetRogueConnectivityColor is then never called at construction.
        /// </summary>
        private Color _rogueModuleConnectivityColor = Color.Yellow;
        /// <summary>
        /// Default Miteto colours; a MitetoConnectivityMessage can replace either one.
        /// </summary>
        private Color _connectColor = Color.FromHex("#4eff00");
        private Color _disconnectColor = Color.Red;

        private ICommand _mitetoTappedCommand;
        public ICommand MitetoTappedCommand
        {
            get => _mitetoTappedCommand;
            set
            {
                if (Equals(_mitetoTappedCommand, value))
                    return;
                _mitetoTappedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _rogueTappedCommand;
        public ICommand RogueTappedCommand
        {
            get => _rogueTappedCommand;
            set
            {
                if (Equals(_rogueTappedCommand, value))
                    return;
                _rogueTappedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The connected label starts as the organisation name; an MitetoConnectivityMessage can
        /// replace it.
        /// </summary>
        private string _miteToConnectedText = ApplicationConstants.SelectedOrganizationName;
        /// <summary>
        /// Disconnected label default; a MitetoConnectivityMessage can replace it.
        /// </summary>
        private string _miteToDisconnectedText = Translations.Text_NotConnected;

        #region "Constructor"
        /// <summary>
		/// HeaderControlViewModel
		/// </summary>
        public HeaderControlViewModel(ILogger logger, IMessenger messenger, INavigationService navigation, IConnectivity connectivity,IAtlasIoc ioc) : base(logger, navigation)
        {
            this._connectivity = connectivity;

            // The Rogue state service is resolved only when the status is shown, so the field
            // stays null otherwise.
            ShowRogueStatus = !ApplicationConstants.DisableRogue;
            if (ShowRogueStatus)
            {
                _rogueConnectionStateService = ioc.GetInstance<IRogueConnectivityStateService>();
                // Seeds the colour from the service's current state; the two-argument overload
                // leaves the text as not connected.
                SetRogueConnectivityColor(_rogueConnectionStateService.ModuleConnectionStatus,
                    _rogueConnectionStateService.ConnectionType);
            }

            // The cloud account counts as connected only when an authentication token is present
            // at construction; afterwards only MitetoConnectivityMessage changes it.
            if (string.IsNullOrEmpty(ApplicationConstants.AuthenticationToken))
            {
                ConnectivityColor = DisconnectColor;
                miteToConnectivity = miteToDisconnectedText;
                miteToConnected = false;
            }
            else
            {
                ConnectivityColor = ConnectColor;
                miteToConnectivity = miteToConnectedText;
                miteToConnected = true;
            }
            //To update connectivity
            messenger.Register<MitetoConnectivityMessage>(this, m =>
            {
                // Each message field is optional and null keeps the current value, so one message
                // can change only the texts, only the colours or only the state.
                if (m.MitetoConnectedText != null)
                    miteToConnectedText = m.MitetoConnectedText;
                if (m.MitetoDisconnectedText != null)
                    miteToDisconnectedText = m.MitetoDisconnectedText;

                if (m.ConnectColor != null)
                    ConnectColor = (Color)m.ConnectColor;
                if (m.DisconnectColor != null)
                    DisconnectColor = (Color)m.DisconnectColor;
                if (m.MitetoConnectedState != null)
                    miteToConnected = (bool)m.MitetoConnectedState;

                // Always recomputes the visible text and colour from the stored state. Example: a
                // message carrying only MitetoConnectedState = false shows the disconnected text
                // in DisconnectColor, red by default.
                if (miteToConnected)
                {
                    miteToConnectivity = miteToConnectedText;
                    ConnectivityColor = ConnectColor;
                }
                else
                {
                    miteToConnectivity = miteToDisconnectedText;
                    ConnectivityColor = DisconnectColor;
                }
            });


            // Mirrors the sync state for the header's syncing indicator.
            messenger.Register<SyncStatusChangedMessage>(this, x => { IsSyncing = x.Syncing; });

            // Written to the field directly, without a change notification; the constructor's
            // earlier Rogue seeding leaves the same text.
            _rogueConnectedText = Translations.Text_NotConnected;
            messenger.Register<RogueConnectionChangedMessage>(this, x =>
            {
                // Shows the serial number while connected; RogueStatusChangeMessage also writes
                // these two properties, and whichever arrives last wins.
                RogueConnectedText = x.Connected ? x.SerialNumber : Translations.Text_NotConnected;
                RogueConnected = x.Connected;
            });

            messenger.Register<RogueStatusChangeMessage>(this, msg =>
            {
                // Uses the carrier serial number from the message as the text, unless the
                // connection type is NotConnectedToRogue.
                SetRogueConnectivityColor(msg.ConnectionStatus, msg.ConnectionType, msg.CarrierSerialNumber);
            });

            // Taps do nothing while connected; they only lead to the login or connect page while
            // disconnected.
            MitetoTappedCommand = new Command(async () =>
            {
                if (!miteToConnected)
                    await NavigationService.NavigateTo<LoginPage>();
            });
            RogueTappedCommand = new Command(async () =>
            {
                if (!RogueConnected)
                    await NavigationService.NavigateTo<RogueConnectPage>();
            });

            // Disconnected is the inverse of device network state, seeded now and kept current by
            // the event below.
            Disconnected = !_connectivity.IsConnected;

            _connectivity.ConnectivityChanged += delegate (object sender, ConnectivityChangedEventArgs e)
            {
                Disconnected = !e.IsConnected;
            };
        }

        #endregion

        /// <summary>
        /// Used where no serial number is known, so the text falls back to not connected.
        /// </summary>
        private void SetRogueConnectivityColor(RogueConnectivityStatus rogueConnectivityStatus, RogueConnectionType rogueConnectionType)
        {
            SetRogueConnectivityColor(rogueConnectivityStatus, rogueConnectionType, Translations.Text_NotConnected);
        }

        /// <summary>
        /// Example: type NotConnectedToRogue gives red, not connected, and the not-connected text.
        /// Any other type gives the serial number as text and RogueConnected = true, in green when
        /// the status is RogueModulePresent and in yellow for any other status.
        /// </summary>
        private void SetRogueConnectivityColor(RogueConnectivityStatus rogueConnectivityStatus, RogueConnectionType rogueConnectionType, string carrierSerialNum)
        {
            RogueConnectedText = carrierSerialNum;
            if (rogueConnectionType == RogueConnectionType.NotConnectedToRogue)
            {
                RogueModuleConnectivityColor = Color.Red;
                RogueConnected = false;
                RogueConnectedText = Translations.Text_NotConnected;
                return;
            }

            if (rogueConnectivityStatus == RogueConnectivityStatus.RogueModulePresent)
            {
                RogueModuleConnectivityColor = RogueModuleConnectedColor;
                RogueConnected = true;
            }
            else
            {
                RogueModuleConnectivityColor = Color.Yellow;
                RogueConnected = true;
            }
        }

        public Color RogueModuleConnectivityColor
        {
            get => _rogueModuleConnectivityColor;
            set
            {
                if (_rogueModuleConnectivityColor == value)
                    return;
                _rogueModuleConnectivityColor = value;
                OnPropertyChanged();
            }
        }

        private bool _miteToConnected;
        /// <summary>
        /// Decides which Miteto text and colour the message handler applies, and gates
        /// MitetoTappedCommand.
        /// </summary>
        public bool miteToConnected
        {
            get => _miteToConnected;
            set
            {
                if (_miteToConnected == value)
                {
                    return;
                }
                _miteToConnected = value;
                OnPropertyChanged();
            }
        }

        private Color _connectivityColor;
        /// <summary>
        /// Displayed Miteto colour; setting ConnectColor or DisconnectColor directly does not
        /// update it, because only the message handler and the constructor copy them here.
        /// </summary>
        public Color ConnectivityColor
        {
            get => _connectivityColor;
            set
            {
                if (_connectivityColor == value)
                {
                    return;
                }
                _connectivityColor = value;
                OnPropertyChanged();
            }
        }

        public Color ConnectColor
        {
            get => _connectColor;
            set
            {
                if (_connectColor == value)
                {
                    return;
                }
                _connectColor = value;
                OnPropertyChanged();
            }
        }


        public Color DisconnectColor
        {
            get => _disconnectColor;
            set
            {
                if (_disconnectColor == value)
                {
                    return;
                }
                _disconnectColor = value;
                OnPropertyChanged();
            }
        }

        private string _miteToConnectivity;
        /// <summary>
        /// Displayed Miteto label; it is recomputed like ConnectivityColor, from the connected or
        /// disconnected text.
        /// </summary>
        public string miteToConnectivity
        {
            get => _miteToConnectivity;
            set
            {
                if (string.Equals(_miteToConnectivity, value, StringComparison.Ordinal))
                {
                    return;
                }
                _miteToConnectivity = value;
                OnPropertyChanged();
            }
        }

        public string miteToConnectedText
        {
            get => _miteToConnectedText;
            set
            {
                if (string.Equals(_miteToConnectedText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _miteToConnectedText = value;
                OnPropertyChanged();
            }
        }

        public string miteToDisconnectedText
        {
            get => _miteToDisconnectedText;
            set
            {
                if (string.Equals(_miteToDisconnectedText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _miteToDisconnectedText = value;
                OnPropertyChanged();
            }
        }

        private bool _showRogueStatus;
        public bool ShowRogueStatus
        {
            get => _showRogueStatus;
            set
            {
                if (_showRogueStatus == value)
                {
                    return;
                }
                _showRogueStatus = value;
                OnPropertyChanged();
            }
        }

        private bool _isSyncing;
        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                if (_isSyncing == value)
                    return;
                _isSyncing = value;
                OnPropertyChanged();
            }
        }

        private bool _rogueConnected;

        /// <summary>
        /// Gates RogueTappedCommand; a yellow module state still counts as connected.
        /// </summary>
        public bool RogueConnected
        {
            get => _rogueConnected;
            set
            {
                if (_rogueConnected == value)
                    return;
                _rogueConnected = value;
                OnPropertyChanged();
            }
        }
        private string _rogueConnectedText;
        public string RogueConnectedText
        {
            get => _rogueConnectedText;
            set
            {
                if (string.Equals(_rogueConnectedText, value, StringComparison.Ordinal))
                    return;
                _rogueConnectedText = value;
                OnPropertyChanged();
            }
        }

        private bool _disconnected;
        public bool Disconnected
        {
            get => _disconnected;
            set
            {
                if (_disconnected == value)
                    return;
                _disconnected = value;
                OnPropertyChanged();
            }
        }

        public Task Initialize()
        {
            // No setup is needed here, since the constructor and message handlers keep all state
            // current.
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }
    }
}
