/*
 * Manages the connection to a Rogue device and its OLTS module. ConnectAsync or TryReconnect sets
 * the target device, and StartConnect runs discovery. ExecuteConnect then fetches the OLTSDevice,
 * and HandleConnectionSuccessful stores it and calls Connect. Connect puts the engines into remote
 * or main mode with per-engine modes from GetModesForEngines, and GetTurboModuleInfo then loads
 * module information. All paths share the target device, OltsDevice, the connection flags,
 * CurrentActiveEngines and ActiveOLTSEngines, which device-manager callbacks, messenger messages
 * and interface notifications all update. Initalize must be called before interface notifications
 * can start reconnects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Shared;
using Gemini.Shared.Messages;

namespace Gemini.Services
{
    public partial class RogueDeviceSupportService : IRogueDeviceSupportService
    {
        #region Static
        /// <summary>
        /// Guards only the check-and-set of _reconnectInProgress in TryReconnect.
        /// </summary>
        private object _lock = new object();
		/// <summary>
		/// Longest time the reconnect task waits for a connect callback before checking the device
		/// manager's state.
		/// </summary>
		private const int DEFAULT_RECONNECT_TIMEOUT_MS = 15000;
		#endregion
		private readonly List<PhysicalPorts> _validOLTSPorts;
		private readonly IDeviceManager _deviceManager;
        private readonly IMessenger _messenger;
        private readonly IPreferencesService _preferencesService;
        private readonly IVersionService _versionService;

        /// <summary>
        /// Target of every connect attempt; connect, reconnect and disconnect all read or overwrite
        /// it, and a failed reconnect resets it to an empty device.
        /// </summary>
        private RogueDevice _rogueToConnectWith;
        private IFoundationManager _manager;
        /// <summary>
        /// Exists only during a TryReconnect attempt; HandleConnectionSuccessful and
        /// HandleConnectionFailed set it to release the waiting task, which is why both check it
        /// for null.
        /// </summary>
        private ManualResetEventSlim _tryConnectReset;
        /// <summary>
        /// True from the start of TryReconnect until its task ends or a connect fails; a second
        /// TryReconnect while it is true throws.
        /// </summary>
        private bool _reconnectInProgress;
        /// <summary>
        /// Endpoint of the last announced IOLTS interface, kept so a repeated announcement of the
        /// same address and port does not start another reconnect.
        /// </summary>
        private string _currentOltsAddress;
        private int _currentOltsPort;
        /// <summary>
        /// Filled by OnTurboModuleInfoReceivedListener; read through DeviceInformation and by
        /// GetTestEnvironmentInfo.
        /// </summary>
        private DeviceInformation _deviceInfo;

        /// <summary>
        /// Raised when an engine switch through SetEngine has connected, with the device, the
        /// selected engines and the engines that received a mode.
        /// </summary>
        public event Action<OLTSDevice, Engine, List<OLTSEngine>> DeviceEngineChanged;
        /// <summary>
        /// Replaced as a whole by GetModesForEngines, except for the cases there that leave it
        /// unchanged; the send methods search it for a connected engine.
        /// </summary>
        public List<OLTSEngine> ActiveOLTSEngines { get; private set; }

        /// <summary>
        /// Resolves collaborators from the service locator and subscribes to connection messages.
        /// The service starts disconnected with the left engine selected.
        /// </summary>
        public RogueDeviceSupportService(IConfigurationService configurationService, IVersionService versionService)
        {
            _deviceManager = ServiceLocator.Current.GetInstance<IDeviceManager>();
            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _preferencesService = ServiceLocator.Current.GetInstance<IPreferencesService>();
            _versionService = versionService;
            _messenger.Register<RogueConnectionChangedMessage>(this, HandleHardwareConnectionChanged);
			_messenger.Register<TurboModuleDisconnectedMessage>(this, OnOltsModuleDisconnectedMessage);
            IsDeviceConnected = false;
            IsTurboModuleConnected = false;
            CurrentActiveEngines = Engine.LeftEngine;
            ActiveOLTSEngines = new List<OLTSEngine>();

            // In a foundation configuration, the target comes from the configured serial number
            // and IP address; otherwise it starts as an empty device until a connect supplies one.
            if (configurationService.IsFoundation)
            {
                _rogueToConnectWith = new RogueDevice(configurationService.SerialNumber, configurationService.IpAddress);
            }
            else
            {
                _rogueToConnectWith = new RogueDevice();
                _messenger.Register<RogueConnectionChangedMessage>(this, HandleHardwareConnectionChanged);
            }

            _validOLTSPorts = new List<PhysicalPorts>
            {
                PhysicalPorts.Left,
                PhysicalPorts.Right
            };
        }

        /// <summary>
        /// Stores the manager and subscribes to IOLTS and MPO switch interface notifications; until
        /// this runs, no interface change reaches the service.
        /// </summary>
        public void Initalize(IFoundationManager manager)
        {
            _manager = manager;
            RegisterForEvents();
        }

        private void RegisterForEvents()
        {
            _manager.AddOnInterfaceNotification(GeminiDevices.IOLTS, OnInterfaceChanged);
            _manager.AddOnInterfaceNotification(GeminiDevices.IMPOSwitch, OnMpoInterfaceChanged);
        }

        private void OnMpoInterfaceChanged(string id, string address, int port, bool created)
        {
            MPODeviceConnectionChanged?.Invoke(this, created);
        }

        private void OnInterfaceChanged(string id, string address, int port, bool created)
        {
            if (created)
            {
                OnInterfaceAdded(id, address, port);
            }
            else
            {
                OnInterfaceRemoved(id);
            }
        }

        private void OnInterfaceAdded(string id, string address, int port)
        {
            // Only IOLTS announcements matter here; MPO switch changes come through
            // OnMpoInterfaceChanged.
            if (GeminiDevices.IOLTS == id)
            {
                // A repeated announcement of an unchanged endpoint is ignored, so it cannot start
                // a second reconnect.
                if (address == _currentOltsAddress && port == _currentOltsPort)
                {
                    return;
                }

                Logger.GetLogger().Log("RogueDeviceSupportService.OnInterfaceAdded() IOLTS Interface added");
                _currentOltsAddress = address;
                _currentOltsPort = port;
                // The returned task is not awaited. TryReconnect throws synchronously if a
                // reconnect is already running.
                TryReconnect();
            }
        }

        private void OnInterfaceRemoved(string id)
        {
            if (GeminiDevices.IOLTS == id)
            {
                // Clearing the endpoint lets the next announcement, even of the same address and
                // port, trigger a reconnect.
                _currentOltsAddress = null;
                _currentOltsPort = 0;
            }
        }

        public DeviceInformation DeviceInformation => _deviceInfo;

        public OLTSDevice OltsDevice { get; private set; }

        public bool IsOltsDeviceReady => OltsDevice != null && OltsDevice.IsInitialized;

        public bool IsConnectedAsRemoteMode { get; private set; }

        public RogueDevice ConnectedRogueDevice => _rogueToConnectWith;

        /// <summary>
        /// Returns the current target at once, with no device I/O.
        /// </summary>
        public Task<RogueDevice> GetCurrentRogueAsync()
        {
            return Task.FromResult(_rogueToConnectWith);
        }

        public bool IsDeviceConnected { get; private set; }

        public bool IsTurboModuleConnected { get; private set; }

        public Engine CurrentActiveEngines { get; private set; }

        /// <summary>
        /// Contains no await, so it completes synchronously. It returns a new default status
        /// without waiting for the outcome, which arrives later through the success or failure
        /// handlers and messenger messages.
        /// </summary>
        public async Task<RogueDeviceConnectionStatus> ConnectAsync(RogueDevice desiredDevice)
        {
            OltsDevice = null;
            _rogueToConnectWith = desiredDevice;

            StartConnect(false, Engine.LeftEngine);

            return new RogueDeviceConnectionStatus();
        }

        public Task StartConnectAsync(bool enumlated, Engine userSelectEngines)
        {
            // The task completes when StartConnect returns; the connection outcome arrives through
            // the callbacks.
            var task = new Task(() => StartConnect(enumlated, userSelectEngines));

            task.Start();
            return task;
        }

        private void StartConnect(bool emulated, Engine userSelectEngines)
        {
            // The emulation flag is global; GetTurboModuleInfo and SwitchEngines read it later.
            GeminiEnvironment.EmulationMode = emulated;

            // When discovery of the current target finishes, the flow continues in ExecuteConnect
            // with the engines the caller chose.
            _deviceManager.Discover(emulated, () => ExecuteConnect(userSelectEngines), _rogueToConnectWith);
        }

        private void ExecuteConnect(Engine userSelectEngines)
        {
            // A device goes to HandleConnectionSuccessful with the chosen engines, and an error
            // goes to HandleConnectionFailed.
            _deviceManager.OltsDevice(async (oltsDevice) => { await HandleConnectionSuccessful(oltsDevice, userSelectEngines); }, exception =>
            {
                HandleConnectionFailed(exception);
            }, true);
        }

        private async Task HandleConnectionSuccessful(OLTSDevice oltsDevice, Engine userSelectEngines)
        {
            // The device manager can report success with no device, so the null case takes the
            // failure path and still releases a waiting reconnect.
            if (oltsDevice == null)
            {
                Logger.GetLogger().Log("HandleConnectionSuccessful() device is null.");
                HandleConnectionFailed(new Exception("HandleConnectionSuccessful - OLTSDevice is null"));
            }

            else
            {
                Logger.GetLogger().Log("HandleConnectionSuccessful() an OLTSDevice object was received.");
                // The engine selection is cast to its numeric enum value for the device.
                oltsDevice.UserEngineCount = (int)userSelectEngines;
                CurrentActiveEngines = userSelectEngines;

                OltsDevice = oltsDevice;
                // Connect runs before the reconnect event is set, so a waiting TryReconnect sees
                // mode setup already done.
                await Connect(userSelectEngines);

                // Starts an asynchronous request whose result arrives through the turbo module
                // listeners and is not awaited.
                GetTurboModuleInfo();
                if(_tryConnectReset != null)
                {
                    _tryConnectReset.Set();
                }
            }
        }

        private void HandleConnectionFailed(Exception exception)
        {
            // Released first so a waiting TryReconnect resumes even though the failure ends the
            // attempt.
            if(_tryConnectReset != null)
            {
                _tryConnectReset.Set();
            }
            Logger.GetLogger().Log("HandleConnectionFailed() Error trying to establish Rogue connection in Rogue. Exception {0}", exception);
            _reconnectInProgress = false;
            OltsDevice = null;
            IsDeviceConnected = false;
            IsTurboModuleConnected = false;
            // Subscribers receive the target device that failed.
            _messenger.Send(new HardwareConnectionFailedMessage(_rogueToConnectWith));
        }

        /// <summary>
        /// Lists bonded Bluetooth devices whose names pass the serial-number check. The Bluetooth
        /// name is used as both the name and the serial number.
        /// </summary>
        public Task<List<RogueDevice>> GetPairedRoguesAsync()
        {
            // gather all bonded bluetooth devices
            var rogueDeviceList = new List<RogueDevice>();

            foreach (var dev in BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                // check if bluetooth device can be connected to
                if (SerialNumberUtility.CanConnectToBluetooth(dev.Name))
                {
                    rogueDeviceList.Add(new RogueDevice { Name = dev.Name, Address = dev.Address, SerialNumber = dev.Name });
                }
            }

            return Task.FromResult(rogueDeviceList);
        }

        /// <summary>
        /// The returned task is created unstarted. It starts only after the device manager's
        /// InitOltsDevice task finishes, then loads the last device from preferences and connects
        /// to it. Its result is true only if the device manager reports the OLTS device connected
        /// after the wait, and false when preferences or a saved device are missing or the
        /// connection does not come up.
        /// </summary>
        public Task<bool> TryReconnect()
        {
            lock (_lock)
            {
                // The check and set happen under the lock, so of two concurrent calls exactly one
                // proceeds and the other throws.
                if (_reconnectInProgress)
                {
                    throw new InvalidAsynchronousStateException("Multiple asynchronous calls to TryReconnect are not allowed");
                }

                _reconnectInProgress = true;
            }

            // Set before connecting, because Connect's mode setup returns early while this flag is
            // false.
            IsTurboModuleConnected = true;
            var cancellationTokenSource = new CancellationTokenSource();
            RogueDevice device = null;
            Logger.GetLogger().Log("TryReconnect() Initializing reconnect process..");

            var connectToDeviceTask = new Task<bool>(() =>
            {
                if (_preferencesService == null)
                {
                    _reconnectInProgress = false;
                    return false;
                }

                device = _preferencesService.GetLastRogueDevice();
                if (device == null)
                {
                    _reconnectInProgress = false;
                    return false;
                }

                // Created before StartConnectAsync, so handlers that run early still find it to
                // set.
                _tryConnectReset = new ManualResetEventSlim(false);
                OltsDevice = null;
                _rogueToConnectWith = device;
                StartConnectAsync(false, Engine.LeftEngine);
                // Resumes when a handler sets the event, or after 15000 ms.
                _tryConnectReset.Wait(DEFAULT_RECONNECT_TIMEOUT_MS, cancellationTokenSource.Token);
                // Cleared so handlers from later connects outside a reconnect skip the Set.
                _tryConnectReset = null;
                // The outcome depends on the device manager's state, not on which handler ran. On
                // failure the target is reset to an empty device.
                if(!_deviceManager.OltsDeviceConnected)
                {
                    _rogueToConnectWith = new RogueDevice();
                    _reconnectInProgress = false;
                    return false;
                }

                _reconnectInProgress = false;
                
                return true;
            }, cancellationTokenSource.Token);
            // This continuation is not the returned task, so a caller awaiting the result can
            // resume before IsDeviceConnected is set and the connection message is sent.
            connectToDeviceTask.ContinueWith(connected =>
            {
                if (connected.Result)
                {
                    _rogueToConnectWith = device;
                    IsDeviceConnected = true;
                    var serial = device != null ? device.SerialNumber : string.Empty;
                    Logger.GetLogger().Log("TryReconnect() connectToDeviceTask returned True. connected to device with Serial No: {0}", serial);
                    _messenger.Send(new OLTSDeviceConnectionChangedMessage(IsDeviceConnected));
                }
                else
                {
                    Logger.GetLogger().Log("TryReconnect() connectToDeviceTask returned False. Not connected");
                }
            }, TaskScheduler.Default);

            // InitOltsDevice must hand back an unstarted task, since it is started below. Its
            // continuation starts the connect task whether initialisation succeeded or failed.
            var initOltsTask = _deviceManager.InitOltsDevice();
            initOltsTask.ContinueWith((a) =>
            {
                connectToDeviceTask.Start();
            }, TaskScheduler.Default);
            // Started only after the continuation is attached, so the connect task cannot be
            // missed.
            initOltsTask.Start();

            return connectToDeviceTask;
        }

        /// <summary>
        /// Remote mode is chosen only if InitializeRemoteMode set the flag earlier; otherwise the
        /// device goes to main mode.
        /// </summary>
        public async Task Connect(Engine engine = Engine.LeftEngine)
        {
            IsDeviceConnected = true;
            CurrentActiveEngines = engine;

            if (IsConnectedAsRemoteMode)
            {
                await InitializeRemoteMode();
            }
            else
            {
                await InitializeMainMode();
            }
        }


        /// <summary>
        /// Asks the hardware factory for IOLTS device ids, passing a 3000 argument, and uses only
        /// the first id. It requests device information from that module, and errors go to
        /// OnTurboModuleErrorListener.
        /// </summary>
        private void GetTurboModuleInfo()
        {
            if (IsDeviceConnected)
            {
                GeminiHardwareFactory.GetFactory().FindDeviceIdByInterfaceId("IOLTS", deviceIds =>
                {
                    var oltsMod = GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(deviceIds[0], GeminiEnvironment.EmulationMode) as IOLTS; 
                    if (oltsMod != null)
                    {
                        oltsMod.GetDeviceInformation(OnTurboModuleInfoReceivedListener, OnTurboModuleErrorListener,
                            false);
                    }
                    else
                    {
                        Logger.GetLogger().Log("Could not get access to IOLTS in RogueDeviceSupportService.");
                    }
                }, OnTurboModuleErrorListener, 3000, GeminiEnvironment.EmulationMode);
            }
            else
            {
                Logger.GetLogger().Log("No connection to Rogue so will not attempt to get Turbo info.");
            }
        }

        public async Task InitializeRemoteMode()
        {
            // Both guards return quietly, leaving the remote flag unchanged.
            if (!IsTurboModuleConnected)
            {
                return;
            }

            if (!IsOltsDeviceReady)
            {
                return;
            }

            // Set before the device fetch, so later Connect calls take the remote path even if the
            // fetch below returns null.
            IsConnectedAsRemoteMode = true;

            OltsDevice = await _deviceManager.OltsDevice(true);

            if (OltsDevice == null)
            {
                return;
            }
            // Same steps as InitializeMainMode: fetch the cached device, pass the engine
            // selection, switch the mode, then apply per-engine modes.
            OltsDevice.UserEngineCount = (int)CurrentActiveEngines;
            await OltsDevice.EnableRemoteMode();

            var modes = GetModesForEngines(OltsDevice.Engines);

            await OltsDevice.SetOltsMode(modes);

            Logger.GetLogger().Log("Connected as Remote mode in {0}", CurrentActiveEngines);
        }

        public async Task InitializeMainMode()
        {
            // Cleared before the guards, so even an early return leaves later Connect calls on the
            // main path.
            IsConnectedAsRemoteMode = false;
            if (!IsTurboModuleConnected)
            {
                return;
            }

            if (!IsOltsDeviceReady)
            {
                Logger.GetLogger().Log("InitializeMainMode() OltsDevice not ready yet");
                return;
            }

            try
            {
                OltsDevice = await _deviceManager.OltsDevice(true);
                OltsDevice.UserEngineCount = (int)CurrentActiveEngines;
                await OltsDevice.EnableMainMode();

                var modes = GetModesForEngines(OltsDevice.Engines);

                await OltsDevice.SetOltsMode(modes);

                Logger.GetLogger().Log("Connected as Main mode with {0} engines", CurrentActiveEngines);
            }
            catch (Exception ex)
            {
                // A DeviceNotFoundException wrapped as the inner exception is rethrown as its own
                // type, so callers can catch it directly; all other exceptions propagate
                // unchanged.
                if (ex.InnerException is DeviceNotFoundException)
                {
                    throw new DeviceNotFoundException(ex.InnerException.Message, ex.InnerException);
                }

                throw;
            }
        }

        /// <summary>
        /// Builds a map from engine index (0 for the left port, 1 for the right) to mode, based on
        /// CurrentActiveEngines. It also replaces ActiveOLTSEngines with the engines that get an
        /// active mode. A null or empty engine list returns an empty map and leaves
        /// ActiveOLTSEngines unchanged, as does any selection value without a case.
        /// </summary>
        private Dictionary<int, GeminiModes> GetModesForEngines(IList<OLTSEngine> engines)
        {
            var modes = new Dictionary<int, GeminiModes>();

            if (engines == null || !engines.Any())
                return modes;

            // Null when no engine sits on that port.
            var engineA = engines.FirstOrDefault(a => a.Port == PhysicalPorts.Left);
            var engineB = engines.FirstOrDefault(a => a.Port == PhysicalPorts.Right);

            var hasMainModeEngine = engines.ToList().Exists(engine => engine.ModeType == EngineModeType.SINGLEMODE);
            var hasRemoteModeEngine = engines.ToList().Exists(engine => engine.ModeType == EngineModeType.MULTIMODE);
            // True only when the list holds both a SINGLEMODE and a MULTIMODE engine.
            var hasMixedEngines = hasMainModeEngine && hasRemoteModeEngine;

            switch (CurrentActiveEngines)
            {
                case Engine.LeftEngine:
                    // Index 0 gets AutoTest even without a left engine, but the active list then
                    // stays empty.
                    modes.Add(0, GeminiModes.AutoTest);

                    ActiveOLTSEngines = new List<OLTSEngine>();
                    if (engineA != null)
                        ActiveOLTSEngines.Add(engineA);
                    break;

                case Engine.RightEngine:
                    modes.Add(1, GeminiModes.AutoTest);

                    ActiveOLTSEngines = new List<OLTSEngine>();
                    if (engineB != null)
                        ActiveOLTSEngines.Add(engineB);

                    break;

                case Engine.LeftEngine | Engine.RightEngine:
                    // For example, with both engines selected, one SINGLEMODE and one MULTIMODE,
                    // the map is empty and ActiveOLTSEngines is not touched. With two SINGLEMODE
                    // engines, both indices get AutoTest and both engines become active.
                    if (!hasMixedEngines)
                    {
                        modes.Add(0, GeminiModes.AutoTest);

                        modes.Add(1, GeminiModes.AutoTest);

                        var engines1 = new List<OLTSEngine>();

                        if (engineA != null)
                            engines1.Add(engineA);

                        if (engineB != null)
                            engines1.Add(engineB);

                        ActiveOLTSEngines = new List<OLTSEngine>(engines1);
                    }

                    break;

                case Engine.None:
                    // Each engine that is present is set to IDLE, and no engine stays active.
                    if (engineA != null)
                        modes.Add(0, GeminiModes.IDLE);

                    if (engineB != null)
                        modes.Add(1, GeminiModes.IDLE);

                    ActiveOLTSEngines = new List<OLTSEngine>();
                    break;
            }

            return modes;
        }

        private void OnTurboModuleInfoReceivedListener(DeviceInformation info)
        {
            var serial = string.Empty;
            if (info != null)
            {
                serial = info?.SerialNumber;
            }

            Logger.GetLogger().Log("OnTurboModuleInfoReceivedListener() DeviceInformation Serial: {0}", serial);
            // Null info is stored as well, and is then wrapped in a TurboModule.
            _deviceInfo = info;

            _rogueToConnectWith.TheTurboModule = new TurboModule(_deviceInfo);
            // The module information is attached to the current target device and broadcast to
            // subscribers.
            _messenger.Send(new TurboModelInfoMessage(_rogueToConnectWith.TheTurboModule));
        }

        private void OnTurboModuleErrorListener(Exception ex)
		{
            // Clears any earlier module information before deciding whether to retry.
            _rogueToConnectWith.TheTurboModule = null;
            Logger.GetLogger().Log("Error retrieving Turbo module info. {0}", ex);
			// Only a timeout starts a fresh request; other errors end the attempt after logging.
			if (ex is TimeoutException)
			{
                Logger.GetLogger().Log("Timeout retrieving Turbo module info. About to try again... {0}", ex);
				GetTurboModuleInfo();
			}
		}

		/// <summary>
		/// Returns null while the device is not ready; otherwise refreshes OltsDevice from the
		/// device manager's cache.
		/// </summary>
		public async Task<OLTSDevice> GetOltsDeviceAsync()
        {
            return await GetOltsDevice(true);
        }

        public async Task<MPODevice> GetMpoDeviceAsync()
        {
            try
            {
                // Any exception is logged and turned into a null result.
                return await _deviceManager.MpoDevice();
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("GetMpoDevice() {0}", ex.Message);
                return null;
            }
        }

        private async Task SwitchEngines(Engine userEngines)
        {
            await DiscoverAndSwitchEngine(GeminiEnvironment.EmulationMode, userEngines);
        }

        /// <summary>
        /// Runs a new discovery in the current emulation mode and reconnects with the given engine
        /// selection.
        /// </summary>
        public async Task SetEngine(Engine engine)
        {
            await SwitchEngines(engine);
        }

        /// <summary>
        /// A DeviceNotFoundException carried as the inner exception is rethrown as its own type;
        /// any other error propagates as is.
        /// </summary>
        private async Task<OLTSDevice> GetOltsDevice(bool useChache)
        {
            if (!IsOltsDeviceReady)
            {
                Logger.GetLogger().Log("GetOltsDevice() OltsDevice not ready yet");
                return null;
            }
            try
            {
                OltsDevice = await _deviceManager.OltsDevice(useChache);
                return OltsDevice;
            }
            catch (Exception ex)
            {
                if (ex.InnerException is DeviceNotFoundException)
                {
                    throw new DeviceNotFoundException(ex.InnerException.Message, ex.InnerException);
                }

                throw;
            }
        }

        /// <summary>
        /// Wraps callback-based discovery in a task. The task completes once OnDiscoveryCompleted
        /// returns, and the finished switch is reported through DeviceEngineChanged.
        /// </summary>
        private Task<bool> DiscoverAndSwitchEngine(bool emulated, Engine userSelectEngines)
        {
            var tcs = new TaskCompletionSource<bool>();

            GeminiEnvironment.EmulationMode = emulated;
            // Unlike StartConnect, no target device is passed here.
            _deviceManager.Discover(emulated, () =>
            {
                OnDiscoveryCompleted(userSelectEngines);
                tcs.SetResult(true);
            });
            return tcs.Task;
        }

        private void OnDiscoveryCompleted(Engine userSelectEngines)
        {
            // Passes false where ExecuteConnect passes true, and sends failures through the same
            // HandleConnectionFailed path.
            _deviceManager.OltsDevice(async (oltsDevice) => { await DiscoveryCompletedSuccessfully(userSelectEngines, oltsDevice); }, exception =>
            {
                HandleConnectionFailed(exception);
            }, false);
        }

        /// <summary>
        /// Works like HandleConnectionSuccessful, but sets UserEngineCount after Connect, neither
        /// requests module information nor sets the reconnect event, and raises DeviceEngineChanged
        /// at the end.
        /// </summary>
        private async Task DiscoveryCompletedSuccessfully(Engine userSelectEngines, OLTSDevice oltsDevice)
        {
            if (oltsDevice == null)
            {
                HandleConnectionFailed(new Exception("DiscoveryCompletedSuccessfully - Device was null"));
                return;
            }

            CurrentActiveEngines = userSelectEngines;
            OltsDevice = oltsDevice;

            await Connect(userSelectEngines);
            oltsDevice.UserEngineCount = (int)userSelectEngines;

            DeviceEngineChanged?.Invoke(OltsDevice, CurrentActiveEngines, ActiveOLTSEngines);
        }

		/// <summary>
		/// Clears the device and flags and blanks the target's serial number and name in place, so
		/// holders of ConnectedRogueDevice see the same object emptied. Subscribers then receive a
		/// false connection message.
		/// </summary>
		public void Disconnect()
        {
            OltsDevice = null;
            IsDeviceConnected = false;
            IsTurboModuleConnected = false;
            _rogueToConnectWith.SerialNumber = string.Empty;
            _rogueToConnectWith.Name = string.Empty;

            Logger.GetLogger().Log("[RogueDeviceSupportService.Disconnect()] Successfully disconnected from Rogue");
            _messenger.Send(new OLTSDeviceConnectionChangedMessage(IsDeviceConnected));
        }

        /// <summary>
        /// A disconnect message runs Disconnect. A connect message stores the serial number as both
        /// serial and name and marks the device connected, without touching OltsDevice.
        /// </summary>
        private void HandleHardwareConnectionChanged(RogueConnectionChangedMessage msg)
        {
            if (!msg.Connected)
            {
                
                Disconnect();
            }
            else
            {
                _rogueToConnectWith.SerialNumber = msg.SerialNumber;
                _rogueToConnectWith.Name = msg.SerialNumber;
                IsDeviceConnected = true;
            }
        }

        private void OnOltsModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
        {
            // Until TryReconnect sets the flag again, InitializeMainMode and InitializeRemoteMode
            // return without configuring the device.
            IsTurboModuleConnected = false;
            Logger.GetLogger().Log("RogueDeviceSupportService.OnHardwareSelectionDeactivatedMessage()");
        }

        /// <summary>
        /// Contains no await, so it runs synchronously. The cancel goes to the first active engine
        /// the device reports connected; if none qualifies, the caller's tcs gets false, and with
        /// no tcs nothing is signalled.
        /// </summary>
        public async void SendCancelAutoMessage(string msg, TaskCompletionSource<bool> tcs = null)
        {
            OLTSEngine connectedEngine = null;

            foreach (var oltsEngine in ActiveOLTSEngines)
            {
                var engineIndex = GeminiEngineUtility.GetEngineIndex(oltsEngine.Port);
                if (OltsDevice != null && OltsDevice.IsConnected(engineIndex))
                {
                    connectedEngine = oltsEngine;
                    break;
                }
            }

            if (connectedEngine != null)
            {
                OltsDevice.SendCancelAutoTestMessage(connectedEngine, msg, tcs);
            }
            else
            {
                tcs?.SetResult(false);
            }
        }

	    /// <summary>
	    /// Targets the first connected active engine, which may be none.
	    /// </summary>
	    public void SendTestEnvironmentMessage(TaskCompletionSource<bool> tcs = null)
	    {
		    var connectedEngine = GetConnectedEngine();
		    SendTestEnvironmentMessage(connectedEngine, tcs);
	    }

	    public void SendTestEnvironmentMessage(OLTSEngine connectedEngine, TaskCompletionSource<bool> tcs = null)
	    {
			// With no engine, tcs gets false and nothing is sent.
			if (connectedEngine == null)
		    {
			    tcs?.SetResult(false);
			    return;
		    }

		    var testEnvInfo = GetTestEnvironmentInfo();
		    OltsDevice.SendTestEnvironmentMessage(connectedEngine, testEnvInfo, tcs);
	    }

	    /// <summary>
	    /// Calibration date and module serial are filled only after module information arrives; the
	    /// app version is always set.
	    /// </summary>
	    public TestEnvironment GetTestEnvironmentInfo()
	    {
		    var info = new TestEnvironment();
		    if (DeviceInformation != null)
		    {
                info.CalibrationDueDate = DeviceInformation.CalibrationDate;
                info.ModuleSerialNumber = DeviceInformation.SerialNumber;
			}
		    info.AppVersion = _versionService.VersionName;

		    return info;
	    }

	    /// <summary>
	    /// Returns null when no OLTS device is held or none of the active engines reports
	    /// connected.
	    /// </summary>
	    private OLTSEngine GetConnectedEngine()
	    {
		    OLTSEngine connectedEngine = null;

		    foreach (var oltsEngine in ActiveOLTSEngines)
		    {
			    var engineIndex = GeminiEngineUtility.GetEngineIndex(oltsEngine.Port);
			    if (OltsDevice != null && OltsDevice.IsConnected(engineIndex))
			    {
				    connectedEngine = oltsEngine;
				    break;
			    }
		    }

		    return connectedEngine;
	    }
    }
}
