/*
 * Keeps one cached OLTS wrapper and one cached MPO wrapper, built from hardware interfaces as they
 * appear and dropped as they go away, and hands them to callers through task-based and
 * callback-based accessors. After Initialize, add and remove notifications for both interfaces
 * arrive at OnInterfaceNotification. An add builds a new OLTSDevice or MPODevice from the hardware
 * factory unless the cached one already has the same address and port; a removal clears that cache
 * and its connected flags. The accessors and Discover only read this cached state, so nothing
 * reports as connected until a notification has added an interface. When an OLTS is asked for or
 * discovered while none is cached, the class also sends a disconnected or connection-failed
 * message through the messenger.
 */
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Messages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Devices
{
    public abstract class BaseDeviceManager : IDeviceManager
    {
        protected bool _hardwareConnected; //set to true from foundation listener when olts interface is connected
        /// <summary>
        /// Cleared by Discover whenever a cached OLTS exists.
        /// </summary>
        protected bool _hardwareConnectionFailure;

        /// <summary>
        /// Replaced on each add notification whose address or port differs from the cached values,
        /// and set to null on removal; both accessors and Discover test these for null to decide
        /// whether a device is present.
        /// </summary>
        protected OLTSDevice _cachedOlts;
        protected MPODevice _cachedMPO;

        /// <summary>
        /// Address and port from the last add notification, kept so that a repeated notification
        /// for the same endpoint keeps the existing wrapper instead of building a new one.
        /// </summary>
        private string _cachedOltsAddress;
        private string _cachedMpoAddress;
        private int _cachedOltsPort;
        private int _cachedMpoPort;

        /// <summary>
        /// Passed into every new OLTSDevice built in OnInterfaceAdded.
        /// </summary>
        protected bool _emulationMode;

        /// <summary>
        /// Both connected flags start false and the cached endpoints start as null and 0, so the
        /// first add notification for each interface always builds a wrapper.
        /// </summary>
        protected BaseDeviceManager(ILogger logger, IFoundationManager manager, IMessenger messenger)
        {
            _messenger = messenger;

            _logger = logger;
            _manager = manager;

            MpoDeviceConnected = false;
            OltsDeviceConnected = false;

            _cachedMpoAddress = _cachedOltsAddress = null;

            _cachedMpoPort = _cachedOltsPort = 0;
        }

        public bool GeminiDeviceInUse { get; set; }

        public bool MpoDeviceConnected { get; set; }

        public bool OltsDeviceConnected { get; protected set; }

        /// <summary>
        /// Set by an add for either interface, but cleared only when the OLTS interface is removed,
        /// so it can stay true while only an MPO is present.
        /// </summary>
        public bool RogueConnected
        {
            get { return _hardwareConnected; }
        }

        #region Initialize

        private bool _initialize;
        private readonly IMessenger _messenger;
        protected readonly ILogger _logger;
        private readonly IFoundationManager _manager;

        public void Initialize()
        {
            // Guard so repeated calls don't register the notification handler twice, which would
            // run every add and remove twice.
            if (_initialize)
            {
                return;
            }
            _initialize = true;
            RegisterForDeviceNotifications();
        }

        private void RegisterForDeviceNotifications()
        {
            // The OLTS listener is registered with the foundation manager and the MPO listener
            // with the hardware factory, but both use the same handler, which tells them apart by
            // id.
            _manager.AddOnInterfaceNotification(
                GeminiDevices.IOLTS, OnInterfaceNotification);

            GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(
                GeminiDevices.IMPO, OnInterfaceNotification);
        }

        private void OnInterfaceNotification(string id, string address, int port, bool created)
        {
            if (created)
            {
                // The created flag selects the branch: true means add with its endpoint, false
                // means remove, which uses only the id.
                OnInterfaceAdded(id, address, port);
            }
            else
            {
                OnInterfaceRemoved(id);
            }
        }

        public Task InitOltsDevice()
        {
            // Requires a cached OLTS; called before an OLTS add notification, _cachedOlts is null
            // and this throws NullReferenceException.
            return _cachedOlts.Initialization;
        }


        private void OnInterfaceAdded(String id, String address, int port)
        {
            if (GeminiDevices.IOLTS == id)
            {
                // Same wrapper, same address and same port means nothing changed, so the existing,
                // possibly already initialized, wrapper is kept.
                if (_cachedOlts != null && _cachedOltsAddress == address && _cachedOltsPort == port)
                {
                    return; // my cachedOlts is up to date.
                }

                LANLADOR.Foundation.Common.Logger.GetLogger().Log("BaseDeviceManage.OnInterfaceAdded() IOLTS Interface added");

                IOLTS olts = GetDevice<IOLTS>(id);
                // Each new wrapper replaces the previous one; the ready callback only logs.
                _cachedOlts = new OLTSDevice(olts, _emulationMode, _logger, x =>
                {
                    LANLADOR.Foundation.Common.Logger.GetLogger().Log("Ready");
                });
                OltsDeviceConnected = true;
                _hardwareConnected = true;
                _cachedOltsAddress = address;
                _cachedOltsPort = port;
            }
            else
            {
                // Any id that is not IOLTS lands in this branch, so it is handled as an MPO.
                if (_cachedMPO != null && _cachedMpoAddress == address && _cachedMpoPort == port)
                {
                    return; // my cachedMPO is up to date.
                }

                IMPO mPO = GetDevice<IMPO>(id);

                _cachedMPO = new MPODevice(mPO, _logger, mpoDev =>
                {
                    LANLADOR.Foundation.Common.Logger.GetLogger().Log("Ready");
                });
                MpoDeviceConnected = true;
                _hardwareConnected = true;
                _cachedMpoAddress = address;
                _cachedMpoPort = port;
            }
        }

        public void OnInterfaceRemoved(String id)
        {
            // Removal compares the id against both names; ids matching neither are ignored and the
            // cached endpoints are left as they were.
            if (GeminiDevices.IOLTS == id)
            {
                _cachedOlts = null;
                OltsDeviceConnected = false;
                // Losing the OLTS clears the shared hardware flag, whereas removing the MPO below
                // leaves it unchanged.
                _hardwareConnected = false;
            }
            else if (GeminiDevices.IMPO == id)
            {
                _cachedMPO = null;
                MpoDeviceConnected = false;
            }
        }

        private static T GetDevice<T>(String interfaceName) where T : IEngineActivator
        {
            IList<string> deviceKeys =
                GeminiHardwareFactory.GetFactory().CheckCacheForDeviceIdByInterfaceId(interfaceName);
            // Takes the first key the factory cache reports for the interface, so at least one
            // device must already be cached for it.
            var deviceKey = deviceKeys[0];
            // The explicit cast throws InvalidCastException if the found hardware is not a T.
            return (T)GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(deviceKey, false);
        }
        #endregion
        public async Task<OLTSDevice> OltsDevice(bool useCache = true)
        {
            // Waits for a pending initialization only when it is not currently Running; a task
            // that is still Running is not awaited here, so the returned wrapper may not be
            // initialized yet.
            if (_cachedOlts != null && !_cachedOlts.IsInitialized && _cachedOlts.Initialization.Status != TaskStatus.Running)
            {
                LANLADOR.Foundation.Common.Logger.GetLogger().Log("BaseDeviceManager.OltsDevice() Initialization Task Status {0}", _cachedOlts.Initialization.Status);

                LANLADOR.Foundation.Common.Logger.GetLogger().Log("BaseDeviceManager.OltsDevice() cached had not finished initializing. Completing initialization");

                // Awaiting a faulted initialization rethrows its exception to the caller.
                await _cachedOlts.Initialization;
            }

            // The result is whatever _cachedOlts holds when the task runs, which is null if no
            // OLTS is cached.
            return await Task.Run(() =>
            {
                return _cachedOlts;
            });
        }

        public void OltsDevice(Action<OLTSDevice> ready, Action<Exception> error, bool useCache = true)
        {
            if (_cachedOlts != null)
            {
                ready.Invoke(_cachedOlts);
                return;
            }

            // The error callback runs first, and then the disconnected message is sent.
            error.Invoke(new NotConnectedException("The module is not connected"));
            _messenger.Send(new TurboModuleDisconnectedMessage());
        }

        public Task<MPODevice> MpoDevice()
        {
            // Like the OLTS task accessor, this can yield null when no MPO is cached.
            return Task.Run(() =>
            {
                return _cachedMPO;
            });
        }

        public void MpoDevice(Action<MPODevice> ready)
        {
            // Invoked even when no MPO is cached, so ready may receive null.
            ready.Invoke(_cachedMPO);
        }

        public void Discover(bool emulationMode, Action listener)
        {
            /*
                Peculiar workflow below;
                1. If cached OLTS is available (i.e. a fully initialized object), trigger a Hardware Connected status and return the listener!
             */
            if (_cachedOlts != null)
            {
                // A cached OLTS counts as a successful discovery: the connected state is restored
                // and the failure flag is cleared before the listener runs.
                _hardwareConnected = true;
                _hardwareConnectionFailure = false;
                listener.Invoke();
                return;
            }

            // Without a cached OLTS the listener still runs, but first, and the failure message
            // follows it; _hardwareConnectionFailure is not set on this path.
            listener.Invoke();
            _messenger.Send(new HardwareConnectionFailedMessage());
        }

        public void Discover(bool emulationMode, Action listener, RogueDevice rogueDevice)
        {
            if (_cachedOlts != null)
            {
                _hardwareConnected = true;
                _hardwareConnectionFailure = false;
                listener.Invoke();
                return;
            }

            listener.Invoke();
            // Same flow as the two-argument Discover; the extra RogueDevice argument does not
            // change what happens.
            _messenger.Send(new HardwareConnectionFailedMessage());
        }
    }
}
