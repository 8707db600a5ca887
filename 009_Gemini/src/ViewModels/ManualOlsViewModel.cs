/*
 * Drives the OLS manual view as an IGeminiDeviceControl, showing one test port per engine found on
 * the left and right physical ports. SetDevice stores the device and engines and, once the view is
 * resumed, runs SetupEngines, which hands each port's engine to its port view model. A reset event
 * is set when setup succeeds; the Task returned by SetDevice waits on that event, up to a fixed
 * time-out. When both MULTIMODE and SINGLEMODE engines exist, port-status messages are used to
 * keep both ports from being on at the same time.
 */
using System;
using Gemini.ManualMode;
using Gemini.Olts;
using Gemini.Services;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Gemini.Shared;
using System.Threading.Tasks;
using Android.Content;
using System.Collections.Generic;
using System.Threading;
using CommonServiceLocator;
using Android.Support.V4.App;

namespace Gemini.ViewModels
{

    public class ManualOlsViewModel : GalaSoft.MvvmLight.ViewModelBase, IGeminiDeviceControl
    {

        /// <summary>
        /// Milliseconds the SetDevice task waits for setup to signal; it ends after 10 s even when
        /// setup never finishes.
        /// </summary>
        private const int FAIL_SAFE_TIME_OUT = 10000;
        /// <summary>
        /// Keys under which the service locator resolves two separate port view models, one per
        /// physical port.
        /// </summary>
        public static readonly string RIGHT_PORT_KEY = "right";
        public static readonly string LEFT_PORT_KEY = "left";

        private readonly IMessenger _messenger;
        private readonly Context _context;
        private readonly ILogger _logger;
        private readonly IMarshalService _marshalService;

        private IOLS _ols;
        private List<OLTSEngine> _engines;
        /// <summary>
        /// True only when the engine list holds both a MULTIMODE and a SINGLEMODE engine; only then
        /// does OnOLSPortChanged turn a port back off.
        /// </summary>
        private bool _sMAndMMPresent;
        /// <summary>
        /// Gates setup: devices that arrive while paused are only stored, and OnResume sets them
        /// up.
        /// </summary>
        private bool _resumed;

        private bool _displayLeftPort;
        private bool _displayRightPort;
        private bool _displaySearching;
        private bool _displayError;
        private string _errorMessage;
        private string _infoMessage;

        private OlsTestPortViewModel _leftPortViewModel;
        private OlsTestPortViewModel _rightPortViewModel;

        /// <summary>
        /// Created anew on each SetDevice with a device, and set at the end of a successful
        /// SetupEngines.
        /// </summary>
        private ManualResetEvent _startOlsEvent;

        private FragmentActivity _activity;
        /// <summary>
        /// Supplies the resources used for the activation error text in SetupEngines.
        /// </summary>
        public FragmentActivity Activity
        {
            get => _activity;
            set
            {
                if (Equals(_activity, value)) return;
                _activity = value;
                RaisePropertyChanged("Activity");
            }
        }

        /// <summary>
        /// Only this constructor sets the messenger and context used by OnResume, OnPause and
        /// OnOLSPortChanged. The other services are resolved from the service locator.
        /// </summary>
        [PreferredConstructor]
        public ManualOlsViewModel(IMessenger messenger, IContextService service) : this(
            ServiceLocator.Current.GetInstance<ILogger>(),
            ServiceLocator.Current.GetInstance<IMarshalService>(),
            ServiceLocator.Current.GetInstance<OlsTestPortViewModel>(LEFT_PORT_KEY),
            ServiceLocator.Current.GetInstance<OlsTestPortViewModel>(RIGHT_PORT_KEY))
        {
            _messenger = messenger;
            _context = service.GetCurrentContext() as Context;
        }

        public ManualOlsViewModel(ILogger logger, IMarshalService marshaler, OlsTestPortViewModel leftPort, OlsTestPortViewModel rightPort)
        {

            _logger = logger;
            _marshalService = marshaler;
            LeftPortViewModel = leftPort;
            RightPortViewModel = rightPort;

            // Starts in the searching state with both ports hidden, until setup finds engines.
            DisplayLeftPort = false;
            DisplayRightPort = false;
            DisplaySearching = true;
            DisplayError = false;
            InfoMessage = "";
        }

        public bool DisplayLeftPort
        {
            get => _displayLeftPort;

            set
            {
                if (_displayLeftPort == value)
                    return;
                _displayLeftPort = value;
                RaisePropertyChanged("DisplayLeftPort");
            }
        }

        public bool DisplayRightPort
        {
            get => _displayRightPort;

            set
            {
                if (_displayRightPort == value)
                    return;
                _displayRightPort = value;
                RaisePropertyChanged("DisplayRightPort");
            }
        }

        public bool DisplaySearching
        {
            get => _displaySearching;

            set
            {
                if (_displaySearching == value)
                    return;
                _displaySearching = value;
                RaisePropertyChanged("DisplaySearching");
            }
        }

        public bool DisplayError
        {
            get => _displayError;

            set
            {
                if (_displayError == value)
                    return;
                _displayError = value;
                RaisePropertyChanged("DisplayError");
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set
            {
                if (string.Equals(_infoMessage, value, StringComparison.Ordinal))
                    return;
                _infoMessage = value;
                RaisePropertyChanged("InfoMessage");
            }
        }

        public OlsTestPortViewModel LeftPortViewModel
        {
            get => _leftPortViewModel;
            set
            {
                if (Equals(_leftPortViewModel, value))
                    return;
                _leftPortViewModel = value;
                RaisePropertyChanged("LeftPortViewModel");
            }
        }

        public OlsTestPortViewModel RightPortViewModel
        {
            get => _rightPortViewModel;
            set
            {
                if (Equals(_rightPortViewModel, value))
                    return;
                _rightPortViewModel = value;
                RaisePropertyChanged("RightPortViewModel");
            }
        }


        public void OnResume()
        {
            _resumed = true;
            // The view is reset to searching on each resume, and a stored device then redisplays
            // the ports.
            DisplayLeftPort = false;
            DisplayRightPort = false;
            DisplaySearching = true;

            // If at the time of resume the engines got set, perform setup.
            if (_ols != null && _engines != null)
                SetupEngines(_engines);

            this._messenger.Register<OLSPortStatusChangedMessage>(this, OnOLSPortChanged);
            InfoMessage = string.Empty;
        }

        public void OnPause()
        {
            _resumed = false;
            _messenger.Unregister<OLSPortStatusChangedMessage>(this, OnOLSPortChanged);
            InfoMessage = string.Empty;
        }

        public Task SetDevice(object device, List<OLTSEngine> engines, params object[] additionalParams)
        {
            // A null or non-IOLS device clears the stored state and returns null;
            // ManualModeViewModel checks for a null task before awaiting.
            if (device == null || !(device is IOLS))
            {
                DeviceAndEnginesDetected(null, null);
                return null;
            }

            _startOlsEvent = new ManualResetEvent(false);
            DeviceAndEnginesDetected(device as IOLS, engines);

            // The event is captured so the task waits on this call's event even if a later
            // SetDevice replaces the field. If setup sets it before the task starts, the event
            // stays signalled and WaitOne returns at once.
            var startEvent = _startOlsEvent;
            return Task.Run(() => {
                startEvent.WaitOne(FAIL_SAFE_TIME_OUT);
                // The field is cleared only if it still holds this call's event, so an event from
                // a newer SetDevice is not cleared.
                Interlocked.CompareExchange(ref _startOlsEvent, null, startEvent);
            });
        }

        public Task<bool> StopDevice(CancellationTokenSource token)
        {
            // Nothing is stopped here; returning null tells callers there is no task to await.
            return null;
        }

        public bool IsStopped
        {
            // Always reports stopped, so ManualModeViewModel never calls StopDevice on this
            // control when switching away.
            get { return true; }
        }

        private void DeviceAndEnginesDetected(IOLS device, List<OLTSEngine> engines)
        {
            // Stored even when paused or empty, so OnResume can replay setup with them.
            _ols = device;
            _engines = engines;

            // When the port is activated it takes a couple seconds before the connection is established, so wait for the Resume and execute code after.
            if (!_resumed)
                return;

            // A device with no engines returns to the searching view. The start event is not set
            // on this path or when paused, so SetDevice's task ends only at the time-out unless
            // OnResume runs setup first.
            if (device == null || engines == null || engines.Count == 0)
            {
                DisplayLeftPort = false;
                DisplayRightPort = false;
                DisplaySearching = true;
                return;
            }

            SetupEngines(engines);
        }

        /// <summary>
        /// async void, so exceptions from port setup are caught here; a failure shows an error and
        /// returns before the start event is set.
        /// </summary>
        private async void SetupEngines(List<OLTSEngine> enginesToUse)
        {
            // FindLast means that when several engines share a port, the last in the list is used.
            // With engines [L1, R1, L2], the left port gets L2 and the right port gets R1.
            var leftEngine = enginesToUse.FindLast(x => x.Port == PhysicalPorts.Left);
            if (leftEngine != null)
            {
                // Display flags are marshalled because this can run from SetDevice off the UI
                // thread.
                _marshalService.RunOnUiThread(() =>
                {
                    DisplayLeftPort = true;
                    DisplaySearching = false;
                });
            }

            var rightEngine = enginesToUse.FindLast(x => x.Port == PhysicalPorts.Right);
            if (rightEngine != null)
            {
                _marshalService.RunOnUiThread(() =>
                {
                    DisplayRightPort = true;
                    DisplaySearching = false;
                });
            }

            _sMAndMMPresent = enginesToUse.Exists(x => x.ModeType == EngineModeType.MULTIMODE) && enginesToUse.Exists(x => x.ModeType == EngineModeType.SINGLEMODE);

            try
            {
                // The left port is set up before the right; a left failure returns without setting
                // up the right port.
                if (leftEngine != null)
                    await LeftPortViewModel.SetPortAndDevice(leftEngine, _ols);
            }
            catch (Exception e)
            {
                //Log Error
                DisplayErrorMessage(_activity.Resources.GetString(Resource.String.error_could_not_activate_hardware));
                _logger.Error("ManualOlsViewModel: Could not set port and device. {0}", e);
                return;
            }

            try
            {
                if (rightEngine != null)
                    await RightPortViewModel.SetPortAndDevice(rightEngine, _ols);
            }
            catch (Exception e)
            {
                //Log Error
                DisplayErrorMessage(_activity.Resources.GetString(Resource.String.error_could_not_activate_hardware));
                _logger.Error("ManualOlsViewModel: Could not set port and device. {0}", e);
                return;
            }

            // Signals SetDevice's waiting task that both present ports are ready.
            _startOlsEvent?.Set();
        }


        private void DisplayErrorMessage(string message)
        {
            _marshalService.RunOnUiThread(() =>
            {
                DisplayErrorMessageUiThread(message);
            });
        }

        private void DisplayErrorMessageUiThread(string message)
        {
            ErrorMessage = message;
            DisplayError = true;
        }

        /// <summary>
        /// When both mode types are present and both ports end up on, the port that just changed is
        /// switched off again, so at most one port stays on.
        /// </summary>
        private void OnOLSPortChanged(OLSPortStatusChangedMessage message)
        {
            switch (message.Port)
            {
                case PhysicalPorts.Left:
                    if (_sMAndMMPresent && LeftPortViewModel.On && RightPortViewModel.On)
                    {
                        LeftPortViewModel.On = false;
                        // Clearing first makes the setter see a change, so the same notice is
                        // raised again on each repeat.
                        InfoMessage = "";
                        InfoMessage = _context.GetString(Resource.String.ols_test_port_already_turned_on);
                    }
                    break;
                case PhysicalPorts.Right:
                    if (_sMAndMMPresent && LeftPortViewModel.On && RightPortViewModel.On)
                    {
                        RightPortViewModel.On = false;
                        InfoMessage = "";
                        InfoMessage = _context.GetString(Resource.String.ols_test_port_already_turned_on);
                    }
                    break;
            }
        }
    }
}
