/*
 * Coordinates the manual-mode screen, switching between the OLS, OPM, OLTS, ORL and Inspect views
 * and binding the matching hardware to the control that drives it. A button command calls a
 * TransitionTo method, which navigates, then calls StartActivateHardware. That either asks the
 * hardware service for a new selection or calls CompleteHardwareActivation directly. A requested
 * selection finishes when the service posts an activated, deactivated or error message, which
 * OnResume subscribes to and OnPause drops. The _isProcessing flag blocks new transitions until
 * one of those paths, or OnPause, clears it.
 */
using System;
using Android.App;
using Android.Content;
using Gemini.ManualMode;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using Gemini.Fragments.Test;

namespace Gemini.ViewModels
{
    public class ManualModeViewModel : ViewModelBase
    {
        /// <summary>
        /// Which manual view is shown; all values but Inspect are bound to a device control in
        /// CompleteHardwareActivation.
        /// </summary>
        public enum ManualHardware
        {
            OPM,
            OLS,
            OLTS,
            ORL,
            Inspect
        }

        private readonly ILogger _logger;
        private readonly ISubviewNavigationService _navigation;
        private readonly IMarshalService _marshalService;
        private readonly IGeminiHardwareService _hardwareService;
        private readonly IMessenger _messenger;

        /// <summary>
        /// Guards the check-and-set of _isProcessing in the transition methods, so two quick clicks
        /// cannot both start a transition.
        /// </summary>
        private object _lock = new object();

        private ManualOpmViewModel _opmViewModel;
        private ManualOlsViewModel _olsViewModel;
        private ManualOrlViewModel _orlViewModel;
        private ManualOltsTestFragment _oltsFragment;

        /// <summary>
        /// Last chosen view; OnResume reopens it, and the activated-message handler uses it to
        /// decide which control gets the device.
        /// </summary>
        private ManualHardware _selectedHardware;
        /// <summary>
        /// The control that currently holds a device; it is detached before another control is
        /// bound and stopped in OnPause.
        /// </summary>
        private IGeminiDeviceControl _activeDeviceControl;
        /// <summary>
        /// True from the start of a transition until activation completes, fails, is deactivated,
        /// or the screen pauses.
        /// </summary>
        private bool _isProcessing;

        private bool _olsButtonEnabled;
        private bool _opmButtonEnabled;
        private bool _oltsButtonEnabled;
        private bool _inspectButtonEnabled;
        private bool _orlButtonEnabled;

        public ManualModeViewModel(
            ILogger logger,
            ISubviewNavigationService navigation,
            IMarshalService marshalService,
            IGeminiHardwareService hardwareService,
            IMessenger messenger,
            ManualOlsViewModel olsViewModel,
            ManualOrlViewModel orlViewModel,
            ManualOpmViewModel opmViewModel,
            ManualOltsTestFragment oltsFragment)
        {

            this._logger = logger;
            this._navigation = navigation;
            this._marshalService = marshalService;
            this._hardwareService = hardwareService;
            this._messenger = messenger;
            this._olsViewModel = olsViewModel;
            this._opmViewModel = opmViewModel;
            this._orlViewModel = orlViewModel;
            this._oltsFragment = oltsFragment;
            this._isProcessing = false;
            // The Inspect button is not set here, so it keeps its default of false until the first
            // activation completes.
            this.OlsButtonEnabled = true;
            this.OpmButtonEnabled = true;
            this.OltsButtonEnabled = true;
            this.OrlButtonEnabled = true;
            // OLS is the starting selection, so the first OnResume opens the OLS view and requests
            // its hardware.
            this._selectedHardware = ManualHardware.OLS;
            this.SetCommands();

        }

        public void OnResume()
        {
            // Registering before starting the service means no selection message sent during
            // start-up is missed.
            _messenger.Register<HardwareSelectionActivatedMessage>(this, OnHardwareSelectionActivatedMessage);
            _messenger.Register<HardwareSelectionDeactivatedMessage>(this, OnHardwareSelectionDeactivatedMessage);
            _messenger.Register<HardwareActivationErrorMessage>(this, OnHardwareActivationErrorMessage);

            _hardwareService.Start();


            // Replays the last selection so the view and its hardware are restored after a pause.
            switch (_selectedHardware)
            {
                case ManualHardware.OLS:
                    TransitionToOls();
                    break;
                case ManualHardware.OLTS:
                    TransitionToOlts();
                    break;
                case ManualHardware.OPM:
                    TransitionToOpm();
                    break;
                case ManualHardware.ORL:
                    TransitionToOrl();
                    break;
                case ManualHardware.Inspect:
                    TransitionToInspect();
                    break;
            }
        }

        public async void OnPause()
        {
            // Unsubscribing first stops a late activation message from binding a device while the
            // screen is paused.
            _messenger.Unregister<HardwareSelectionActivatedMessage>(this, OnHardwareSelectionActivatedMessage);
            _messenger.Unregister<HardwareSelectionDeactivatedMessage>(this, OnHardwareSelectionDeactivatedMessage);
            _messenger.Unregister<HardwareActivationErrorMessage>(this, OnHardwareActivationErrorMessage);

            // Emergency catch all cleanup in the event a test wasn't properly torn down
            // Ask the control to stop current device
            if (_activeDeviceControl != null)
            {
                try
                {
                    // StopDevice may return null, as the OLS control does, so the task is awaited
                    // only when present.
                    var stopTask = _activeDeviceControl.StopDevice(new System.Threading.CancellationTokenSource());
                    if (stopTask != null)
                        await stopTask;
                }
                catch (Exception e)
                {
                    _logger.Error("Could not stop active device {0}", e);
                }

                // Remove devices from current control
                _activeDeviceControl.SetDevice(null, null);
            }

            // Cleared so the transition made by the next OnResume is not rejected by the guard.
            _isProcessing = false;
        }

        /// <summary>
        /// Each command and flag setter below returns early on an equal value, so bindings see a
        /// change event only for real changes.
        /// </summary>
        private RelayCommand orlClicked;
        public RelayCommand OrlClicked
        {
            get => orlClicked;
            set
            {
                if (object.Equals(orlClicked, value))
                    return;
                orlClicked = value;
                RaisePropertyChanged("OrlClicked");
            }
        }

        private RelayCommand opmClicked;
        public RelayCommand OpmClicked
        {
            get => opmClicked;
            set
            {
                if (object.Equals(opmClicked, value))
                    return;
                opmClicked = value;
                RaisePropertyChanged("OpmClicked");
            }
        }

        private RelayCommand olsClicked;
        public RelayCommand OlsClicked
        {
            get => olsClicked;
            set
            {
                if (object.Equals(olsClicked, value))
                    return;
                olsClicked = value;
                RaisePropertyChanged("OlsClicked");
            }
        }

        private RelayCommand oltsClicked;
        public RelayCommand OltsClicked
        {
            get => oltsClicked;
            set
            {
                if (object.Equals(oltsClicked, value))
                    return;
                oltsClicked = value;
                RaisePropertyChanged("OltsClicked");
            }
        }

        private RelayCommand inspectClicked;
        public RelayCommand InspectClicked
        {
            get => inspectClicked;
            set
            {
                if (object.Equals(inspectClicked, value))
                    return;
                inspectClicked = value;
                RaisePropertyChanged("InspectClicked");
            }
        }

        public bool OrlButtonEnabled
        {
            get => _orlButtonEnabled;

            set
            {
                if (_orlButtonEnabled == value)
                    return;
                _orlButtonEnabled = value;
                RaisePropertyChanged("OrlButtonEnabled");
            }
        }

        public bool OpmButtonEnabled
        {
            get => _opmButtonEnabled;

            set
            {
                if (_opmButtonEnabled == value)
                    return;
                _opmButtonEnabled = value;
                RaisePropertyChanged("OpmButtonEnabled");
            }
        }

        public bool OlsButtonEnabled
        {
            get => _olsButtonEnabled;

            set
            {
                if (_olsButtonEnabled == value)
                    return;
                _olsButtonEnabled = value;
                RaisePropertyChanged("OlsButtonEnabled");
            }
        }

        public bool OltsButtonEnabled
        {
            get => _oltsButtonEnabled;

            set
            {
                if (_oltsButtonEnabled == value)
                    return;
                _oltsButtonEnabled = value;
                RaisePropertyChanged("OltsButtonEnabled");
            }
        }

        public bool InspectButtonEnabled
        {
            get => _inspectButtonEnabled;

            set
            {
                if (_inspectButtonEnabled == value)
                    return;
                _inspectButtonEnabled = value;
                RaisePropertyChanged("InspectButtonEnabled");
            }
        }

        private async void StartActivateHardware(ManualHardware type, object deviceController, HardwareSelection selection)
        {
            // Recorded first, because the activated-message handler reads it to finish this
            // activation.
            _selectedHardware = type;

            // The previous control is stopped only while it is running and only if it is not the
            // control now being activated.
            if (_activeDeviceControl != null && !_activeDeviceControl.IsStopped && _activeDeviceControl != deviceController)
            {
                var cancel = new CancellationTokenSource();
                var stopTask = _activeDeviceControl.StopDevice(cancel);
                if (stopTask != null)
                    await stopTask;
            }

            // A new or different selection goes through the service and completes in the
            // activated-message handler; a selection equal to the active one is already in place,
            // so activation completes at once.
            if (_hardwareService.ActiveSelection == null || !_hardwareService.ActiveSelection.Equals(selection))
                _hardwareService.RequestHardware(selection, false);
            else
                CompleteHardwareActivation(type);
        }

        /// <summary>
        /// Detaches the current control, picks the control and device for the type, binds them with
        /// the service's active engines, then re-enables buttons. Inspect never reaches here, since
        /// the activated-message handler filters it out.
        /// </summary>
        private async void CompleteHardwareActivation(ManualHardware type)
        {
            if (_activeDeviceControl != null)
            {
                var setDevice = _activeDeviceControl.SetDevice(null, null);
                if (setDevice != null)
                    await setDevice;
            }

            object device = null;
            object extraParam = null;
            switch (type)
            {
                case ManualHardware.OLS:
                    _activeDeviceControl = _olsViewModel;
                    device = _hardwareService.GetOls();
                    break;
                case ManualHardware.OPM:
                    _activeDeviceControl = _opmViewModel;
                    device = _hardwareService.GetOpm();
                    break;
                case ManualHardware.OLTS:
                    _activeDeviceControl = _oltsFragment;
                    device = _hardwareService.GetOlts();
                    break;
                case ManualHardware.ORL:
                    _activeDeviceControl = _orlViewModel;
                    // ORL uses the OLTS device and also passes the service's referenced device as
                    // the extra parameter.
                    device = _hardwareService.GetOlts();
                    extraParam = _hardwareService.GetReferencedDevice();
                    break;
            }

            // SetDevice may return null, for example when the device is not of the expected type,
            // so the task is awaited only when present.
            var task = _activeDeviceControl.SetDevice(device, _hardwareService.ActivatedEngines, extraParam);
            if (task != null)
                await task;

            // Every button but the one for the chosen view is enabled. For OPM, the OPM button
            // stays disabled while OLS, OLTS, ORL and Inspect are enabled.
            _marshalService.RunOnUiThread(() =>
            {
                OlsButtonEnabled = !(type == ManualHardware.OLS);
                OltsButtonEnabled = !(type == ManualHardware.OLTS);
                OpmButtonEnabled = !(type == ManualHardware.OPM);
                OrlButtonEnabled = !(type == ManualHardware.ORL);
                InspectButtonEnabled = true;
                // Clearing the flag inside the UI-thread block means a new transition can start
                // only after the buttons are restored.
                _isProcessing = false;
            });
        }

        public void TransitionToOrl()
        {
            // The check and set are done under the lock. The rest of the transition runs outside
            // it, and the flag stays set until activation finishes.
            lock (_lock)
            {
                if (_isProcessing)
                    return;

                _isProcessing = true;
            }

            // Disables every button, including Inspect, so no other view can be chosen while
            // hardware is being activated.
            EnableButtons(false);

            _logger.Info("Transition to ORL");
            _navigation.TransitionToView(ManualModeViews.ORL_VIEW);
            // ORL asks for a manual ORL selection in BOTH mode.
            StartActivateHardware(ManualHardware.ORL, _orlViewModel, new HardwareSelection { HasManualOrl = true, Mode = EngineModeType.BOTH });

        }


        private void TransitionToOpm()
        {
            lock (_lock)
            {
                if (_isProcessing)
                    return;

                _isProcessing = true;
            }

            EnableButtons(false);

            _logger.Error("Transition to OPM");
            _navigation.TransitionToView(ManualModeViews.OPM_VIEW);
            // OPM and OLS request the same selection, so switching between them finds it already
            // active and completes without a new request.
            StartActivateHardware(ManualHardware.OPM, _opmViewModel, new HardwareSelection { HasOls = true, HasOpm = true, HasOlts = false, Mode = EngineModeType.BOTH });
        }

        private void TransitionToOls()
        {
            lock (_lock)
            {
                if (_isProcessing)
                    return;

                _isProcessing = true;
            }

            EnableButtons(false);

            _logger.Error("Transition to OLS");
            _navigation.TransitionToView(ManualModeViews.OLS_VIEW);
            StartActivateHardware(ManualHardware.OLS, _olsViewModel, new HardwareSelection { HasOls = true, HasOpm = true, HasOlts = false, Mode = EngineModeType.BOTH });
        }

        private void TransitionToOlts()
        {
            lock (_lock)
            {
                if (_isProcessing)
                    return;

                _isProcessing = true;
            }

            EnableButtons(false);
            // The OLTS button and the selection are set here before activation, even though
            // StartActivateHardware sets the selection again.
            OltsButtonEnabled = false;
            _selectedHardware = ManualHardware.OLTS;

            _logger.Error("Transiton to OLTS");
            _navigation.TransitionToView(ManualModeViews.OLTS_VIEW);

            // Uses the mode of the first Cw or Laser engine already active, or Cw when no such
            // engine is known.
            var attenuatedModeEnabled = _hardwareService.ActivatedEngines?.Find(engine => engine.ModeType == EngineModeType.MULTIMODE || engine.ModeType == EngineModeType.SINGLEMODE)?.ModeType ?? EngineModeType.MULTIMODE;

            StartActivateHardware(ManualHardware.OLTS, _oltsFragment, new HardwareSelection { HasOls = false, HasOpm = false, HasOlts = true, Mode = attenuatedModeEnabled });
        }

        /// <summary>
        /// Inspect needs no hardware, so it skips the lock and activation. It leaves _isProcessing
        /// and the active device control as they are.
        /// </summary>
        private void TransitionToInspect()
        {
            _logger.Info("Inspect transition clicked");

            // Every button but Inspect is enabled at once, with no activation to wait for.
            EnableButtons(true);
            InspectButtonEnabled = false;
            _selectedHardware = ManualHardware.Inspect;
            _navigation.TransitionToView(ManualModeViews.INSPECTION_VIEW);
        }

        private void EnableButtons(bool enable)
        {
            // Marshalled because it is also called from message handlers that may run off the UI
            // thread.
            _marshalService.RunOnUiThread(() =>
            {
                _logger.Error("Enabling all buttons: {0}", enable);
                // The chained assignment sets all five flags to the same value.
                OlsButtonEnabled = OpmButtonEnabled = OltsButtonEnabled = OrlButtonEnabled = InspectButtonEnabled = enable;
            });
        }

        /// <summary>
        /// Each command calls its transition, so the guard against overlapping transitions applies
        /// to every button.
        /// </summary>
        private void SetCommands()
        {
            this.OpmClicked = new RelayCommand(TransitionToOpm);
            this.OlsClicked = new RelayCommand(TransitionToOls);
            this.OltsClicked = new RelayCommand(TransitionToOlts);
            this.OrlClicked = new RelayCommand(TransitionToOrl);
            this.InspectClicked = new RelayCommand(TransitionToInspect);
        }

        private void OnHardwareActivationErrorMessage(HardwareActivationErrorMessage message)
        {
            _logger.Error("HardwareActivationErrorMessage ---------------- Error");
            // Re-enables every button, including the current one, so the user can retry any
            // selection after a failed activation.
            EnableButtons(true);
            _isProcessing = false;
        }

        private void OnHardwareSelectionDeactivatedMessage(HardwareSelectionDeactivatedMessage message)
        {
            // Detaches all four controls, not just the active one, because the service no longer
            // holds any selection.
            _marshalService.RunOnUiThread(() =>
            {
                _olsViewModel.SetDevice(null, null);
                _opmViewModel.SetDevice(null, null);
                _oltsFragment.SetDevice(null, null);
                _orlViewModel.SetDevice(null, null);

                _activeDeviceControl = null;
                _isProcessing = false;
            });
        }

        /// <summary>
        /// Inspect has no device control, so activations arriving while it is selected are ignored;
        /// they only end the transition that requested them.
        /// </summary>
        private void OnHardwareSelectionActivatedMessage(HardwareSelectionActivatedMessage message)
        {
            if (_selectedHardware != ManualHardware.Inspect)
            {
                _marshalService.RunOnUiThread(() =>
                {
                    CompleteHardwareActivation(_selectedHardware);
                });
            }
            else
            {
                _isProcessing = false;
            }
        }
    }
}
