/*
 * Drives a discovery screen that keeps an emulation-mode option hidden until a five-tap gesture
 * reveals it, and passes pairing and connecting on to others. ShowEmulationMode is the shared
 * flag. Its setter, the constructor, NavigatedTo and the tap handler all go through it, and the
 * setter will not hide the option while the emulation mode service reports the mode enabled.
 * Pairing raises an event for the view instead of navigating. Connect forwards an engine count to
 * the rogue device support service.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using Gemini.Services;
using Gemini.Shared;
using System;
using System.Threading.Tasks;

namespace Gemini.ViewModels
{
    public class DiscoveryViewModel : GeminiViewModelBase
    {
        private int _numberOfTaps;
        /// <summary>
        /// Writing this field directly skips the setter, so neither the stays-on rule nor the
        /// change notification applies.
        /// </summary>
        protected internal bool _showEmulationMode;

        private readonly IEmulationModeService _emulationModeService;

        public bool ShowEmulationMode
        {
            get => _showEmulationMode;
            set
            {
                if (_showEmulationMode == value)
                    return;

                // make sure Emulation Mode stays ON if it is on
                if (_emulationModeService.IsEmulationModeEnabled())
                {
                    // This is forced to true even when false is requested, so while the service
                    // reports the mode enabled a fifth tap cannot hide the option. A notification
                    // still fires because the requested value differed from the field.
                    _showEmulationMode = true;
                }
                else
                {
                    _showEmulationMode = value;
                }
                OnPropertyChanged(() => ShowEmulationMode);
            }
        }

        private readonly INavigationService _navigationService;

        #region Relay Commands

        private RelayCommand _pairDeviceCommand;
        public RelayCommand PairDeviceCommand
        {
            get => _pairDeviceCommand;
            set
            {
                if (Equals(_pairDeviceCommand, value))
                    return;

                _pairDeviceCommand = value;
                OnPropertyChanged(() => PairDeviceCommand);
            }
        }

        RelayCommand _magicTouchCommand;

        public RelayCommand MagicTouchCommand
        {
            get => _magicTouchCommand;
            set
            {
                if (Equals(_magicTouchCommand, value))
                    return;

                _magicTouchCommand = value;
                OnPropertyChanged(() => MagicTouchCommand);
            }
        }

        #endregion

        Shared.IRogueDeviceSupportService _rogueDeviceSupportService;
        public event EventHandler NavigateToPairingScreenEvent;
        void RaiseNavigateToPairingScreenEvent()
        {
            if (NavigateToPairingScreenEvent != null)
                NavigateToPairingScreenEvent(this, null);
        }

        public DiscoveryViewModel(
            IEmulationModeService emulationModeService,
            INavigationService navigationService,
            Shared.IRogueDeviceSupportService rogueDeviceSupportService)
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            MagicTouchCommand = new RelayCommand(ExecuteMagicTouch, false);
            PairDeviceCommand = new RelayCommand(ExecutePairDevice, false);
            _navigationService = navigationService;
            _emulationModeService = emulationModeService;
            // This must follow the assignment of the service, because the setter queries it. When
            // the service reports disabled, false equals the field's default and no notification
            // is raised.
            ShowEmulationMode = _emulationModeService.IsEmulationModeEnabled();
        }

        void ExecutePairDevice()
        {
            RaiseNavigateToPairingScreenEvent();
        }

        public void NavigatedTo()
        {
            if (_emulationModeService.IsEmulationModeEnabled())
            {
                // make sure Emulation Mode stays ON if it is on
                ShowEmulationMode = true;
            }
                // This runs on every call, after the if. When emulation is enabled the setter
                // turns the false back into true, so the result always mirrors the service.
                ShowEmulationMode = false;
        }

        private void ExecuteMagicTouch()
        {
            // Taps one to four only count up. The fifth tap, seen with the counter at 4, resets it
            // to 0 and toggles the option.
            if (_numberOfTaps < 4)
            {
                ++_numberOfTaps;
                return;
            }

            _numberOfTaps = 0;
            ShowEmulationMode = !ShowEmulationMode;
        }

        public async Task Connect(int numberOfEngines)
        {
            // The int is cast straight to Engine; the cast does not check that the number names a
            // defined member.
            await _rogueDeviceSupportService.Connect((Engine)numberOfEngines);
        }
    }
}
