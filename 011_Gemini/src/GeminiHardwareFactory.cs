/*
 * Finds and builds device objects for hardware interfaces that the FoundationManager discovers, or
 * emulators in their place, through one lazily created singleton. An interface id resolves to
 * device ids, which CreateHardwareByDeviceId splits on ':' into hardware id, address and port.
 * Built objects are cached by device id in _activeDevices, so repeated lookups return the same
 * instance. The MPO tester is a composite: it exists only while an MPO switch and an OLTS are both
 * discovered, and its id is their two device ids joined by '|'. Initialize subscribes to switch
 * and OLTS notifications that keep that id current and raise IMPO events to locally held
 * listeners.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using LANLADOR.Foundation.Common;

using Gemini.Olts;
using Gemini.Shared;

namespace Gemini
{
	/// <summary>
	/// Thrown by FindDeviceIdByInterfaceId when the interface id is null or empty.
	/// </summary>
	public class InvalidInterfaceIdException : Exception
	{
		public InvalidInterfaceIdException(string message) : base(message)
		{
		}
	}
	
	public class InvalidDeviceIdException : Exception
	{
		public InvalidDeviceIdException(string message) : base(message)
		{
		}
	}

	public class GeminiHardwareFactory
	{
		private const int ROUTER_SETTLE_TIMEOUT = 1000;

		/// <summary>
		/// Lazy&lt;T&gt; built from a factory delegate uses the thread-safe
		/// execution-and-publication mode, so the private constructor runs at most once, on the
		/// first GetFactory call.
		/// </summary>
		private static readonly Lazy<GeminiHardwareFactory> _singleton = new Lazy<GeminiHardwareFactory>(
			() => { return new GeminiHardwareFactory(); });

		/// <summary>
		/// Static so that the static GetHardwareIds can reach it. It is assigned only in the
		/// instance constructor, so GetHardwareIds depends on GetFactory having been called first.
		/// </summary>
		private static FoundationManager _manager;

		private bool _initalized;
		private bool _connected;
		/// <summary>
		/// Maps an interface id to a one-element list of emulator names. The names must be ones
		/// CreateEmulator recognises.
		/// </summary>
		private Dictionary<string, List<string>> _emulators;
		/// <summary>
		/// Cache of built objects keyed by device id or emulator name, shared by
		/// FindHardwareByDeviceId and CreateHardwareByDeviceId.
		/// </summary>
		private Dictionary<string, object> _activeDevices;
		/// <summary>
		/// IMPO events are raised by this class itself rather than by the manager.
		/// CheckForMPOInterface and RemoveMPOInterface call these listeners.
		/// </summary>
		private List<OnInterfaceNotificationListener> _mpoDeviceListeners;
		/// <summary>
		/// Holds 'switchDeviceId|oltsDeviceId' while both parts are known, and null after
		/// RemoveMPOInterface.
		/// </summary>
		private string _mpoDeviceId;

		private GeminiHardwareFactory()
		{
			_activeDevices = new Dictionary<string, object>();
			_manager = FoundationManager.GetManager();
			_mpoDeviceListeners = new List<OnInterfaceNotificationListener>();
			_initalized = false;
			_connected = false;
			AddEmulators();
		}

		public RogueDevice CurrentRogueDevice { get; private set; }

		public bool IsConnected()
		{
			return _connected;
		}

		public bool IsInitalized
		{
			get
			{
				return _initalized;
			}
		}

		/// <summary>
		/// Both flags are set here and nowhere else in this class, before any device has been
		/// found. Each call adds another pair of switch and OLTS handlers to the manager.
		/// </summary>
		public void Initialize()
		{
			_initalized = true;
			_connected = true;

			// determine available MPO device ids and register singleton when detected
			_manager.AddOnInterfaceNotification(
				GeminiDevices.IMPOSwitch,
				(id, address, port, created) =>
				{
					// Any newly created switch re-evaluates the pair. A removal clears the MPO
					// only when the removed switch matches part 0 of _mpoDeviceId.
					if (created)
					{
						CheckForMPOInterface();
					}
					else if (IsMpoPart(0, System.Convert.ToString(address), System.Convert.ToString(port)))
					{
						RemoveMPOInterface();
					}
				});

			_manager.AddOnInterfaceNotification(
				GeminiDevices.IOLTS,
				(id, address, port, created) =>
				{
					// Same logic as the switch handler, except the OLTS is part 1, the second
					// half, of the MPO id.
					if (created)
					{
						CheckForMPOInterface();
					}
					else if (IsMpoPart(1, System.Convert.ToString(address), System.Convert.ToString(port)))
					{
						RemoveMPOInterface();
					}
				});
		}

		/// <summary>
		/// Compares the address and port fields of one half of the MPO id. Example: with id
		/// 'IMPOSwitch:hostA:5000|IOLTS:hostB:6000', part 1 splits into ['IOLTS','hostB','6000'],
		/// so it matches address 'hostB' with port '6000'.
		/// </summary>
		private bool IsMpoPart(int part, string address, string port)
		{
			if (string.IsNullOrEmpty(_mpoDeviceId))
			{
				return false;
			}

			var parts = _mpoDeviceId.Split('|')[part].Split(':');
			return parts[1] == address && parts[2] == port;
		}

		/// <summary>
		/// IMPO listeners stay in the local list, because this class raises those events itself;
		/// every other id is handed to the manager.
		/// </summary>
		public void AddOnInterfaceNotificationListener(
			string interfaceId, 
			OnInterfaceNotificationListener listener)
		{
			if (interfaceId == GeminiDevices.IMPO)
			{
				_mpoDeviceListeners.Add(listener);
			}
			else
			{
				_manager.AddOnInterfaceNotification(interfaceId, listener);
			}
		}

		public void RemoveInterfaceNotificationListener(
			string interfaceId, 
			OnInterfaceNotificationListener listener)
		{
			if (interfaceId == GeminiDevices.IMPO)
			{
				_mpoDeviceListeners.Remove(listener);
			}
			else
			{
				_manager.RemoveOnInterfaceNotification(interfaceId, listener);
			}
		}

		/// <summary>
		/// Clearing the manager's listeners for the switch or OLTS id also drops this class's own
		/// handlers for it. For those two ids the handlers are registered again so MPO tracking
		/// keeps working.
		/// </summary>
		public void RemoveAllInterfaceNotifications(string interfaceId)
		{
			_manager.RemoveAllInterfaceNotifications(interfaceId);

			if(interfaceId == GeminiDevices.IMPO)
			{
				_mpoDeviceListeners.Clear();
			}

			if (interfaceId == GeminiDevices.IMPOSwitch)
			{
				// determine available MPO device ids and register singleton when detected
				_manager.AddOnInterfaceNotification(
					GeminiDevices.IMPOSwitch,
					(id, address, port, created) =>
					{
						if (created)
						{
							CheckForMPOInterface();
						}
						else if (IsMpoPart(0, System.Convert.ToString(address), System.Convert.ToString(port)))
						{
							RemoveMPOInterface();
						}
					});
			}

			if (interfaceId == GeminiDevices.IOLTS)
			{
				_manager.AddOnInterfaceNotification(
					GeminiDevices.IOLTS,
					(id, address, port, created) =>
					{
						if (created)
						{
							CheckForMPOInterface();
						}
						else if (IsMpoPart(1, System.Convert.ToString(address), System.Convert.ToString(port)))
						{
							RemoveMPOInterface();
						}
					});
			}
		}

		/// <summary>
		/// Does nothing when no MPO is set, so a second removal notifies no one. Listeners receive
		/// IMPO with a null address, port -1 and created=false.
		/// </summary>
		private void RemoveMPOInterface()
		{
			if (!string.IsNullOrEmpty(_mpoDeviceId))
			{
				_mpoDeviceId = null;

				// Iterates over a copy so that a listener can add or remove listeners during the
				// callback without breaking the loop.
				foreach (var item in new List<OnInterfaceNotificationListener>(_mpoDeviceListeners))
				{
					item(GeminiDevices.IMPO, null, -1, false);
				}
			}
		}

		/// <summary>
		/// Builds the MPO id from the first discovered switch and the first discovered OLTS, then
		/// notifies IMPO listeners with created=true. If either kind is missing it returns and
		/// leaves any earlier id in place. It runs on every switch or OLTS creation, so listeners
		/// can be told again about the same MPO.
		/// </summary>
		private void CheckForMPOInterface()
		{
			var mpoSwitchIds = GetHardwareIds(GeminiDevices.IMPOSwitch);
			if (mpoSwitchIds == null || mpoSwitchIds.Count == 0)
			{
				return;
			}

			var oltsIds = GetHardwareIds(GeminiDevices.IOLTS);
			if (oltsIds == null || oltsIds.Count == 0)
			{
				return;
			}

			_mpoDeviceId = string.Format("{0}|{1}",
				mpoSwitchIds[0],
				oltsIds[0]);

			Logger.GetLogger().Log("[GeminiHardwareFactory::Initialize] FoundationManager Initialization complete");

			foreach (var item in new List<OnInterfaceNotificationListener>(_mpoDeviceListeners))
			{
				item(GeminiDevices.IMPO, null, -1, true);
			}
		}

		public void RequestDiscoveryUpdate()
		{
			_manager.RequestDiscoveryUpdate();
		}

		public bool InterfaceAvailable(
			string interfaceId, 
			bool useEmulator = true)
		{
			// With the flag set, which is the default, only the emulator table is checked and real
			// hardware is never queried.
			if (useEmulator)
			{
				return _emulators.ContainsKey(interfaceId);
			}
			else if (interfaceId == GeminiDevices.IMPO)
			{
				return !string.IsNullOrEmpty(_mpoDeviceId);
			}
			else
			{
				var ids = GetHardwareIds(interfaceId);

				if (ids == null || ids.Count == 0)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// For IMPO this returns a one-element list even when no MPO exists; the element is then
		/// null. Other ids yield null, not an empty list, when nothing is discovered.
		/// </summary>
		public List<string> CheckCacheForDeviceIdByInterfaceId(string interfaceId)
		{
			if (interfaceId == GeminiDevices.IMPO)
			{
				return new List<string> { _mpoDeviceId };
			}

			return GetHardwareIds(interfaceId);
		}

		/// <summary>
		/// Results arrive through the callbacks, not the return value. The emulator, MPO and
		/// already-discovered cases call back synchronously and return null. Otherwise it returns a
		/// task that requests rediscovery, blocks a worker thread for the full timeout and then
		/// checks once. With the default of 3000 ms, a device that appears after 1 s is still
		/// reported only after 3 s.
		/// </summary>
		public Task FindDeviceIdByInterfaceId(
			string interfaceId,
			OnDeviceIdFoundListener callback,
			OnErrorListener exceptionCallback,
			int timeout = 3000/* milliseconds */,
			bool useEmulators = true)
		{
			if (string.IsNullOrEmpty(interfaceId))
			{
				throw new InvalidInterfaceIdException("Invalid interface id");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback", "callback can not be null");
			}

			if (exceptionCallback == null)
			{
				throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null");
			}

			if (useEmulators)
			{
				if (_emulators.ContainsKey(interfaceId))
				{
					// The names passed here are emulator names that FindHardwareByDeviceId can
					// build when its emulator flag is set.
					callback(_emulators[interfaceId]);
				}
				else
				{
					exceptionCallback(new KeyNotFoundException(
						string.Format("Emulator does not exist for interface '{0}'.", interfaceId)));
				}

				return null;
			}
			else if(interfaceId == GeminiDevices.IMPO)
			{
				if(!string.IsNullOrEmpty(_mpoDeviceId))
				{
					callback(new List<string> { _mpoDeviceId });
				}
				else
				{
					exceptionCallback(new DeviceNotFoundException(string.Format("Interface '{0}' not found", interfaceId)));
				}

				return null;
			}

			var ids = GetHardwareIds(interfaceId);

			if (ids != null)
			{
				callback(ids);
				return null;
			}
			else if (timeout == 0)
			{
				exceptionCallback(new DeviceNotFoundException(string.Format("Interface '{0}' not found", interfaceId)));
				return null;
			}

			return Task.Run(() =>
			{
				_manager.RequestDiscoveryUpdate();

				var result = Task.Delay(timeout);

				result.Wait();

				ids = GetHardwareIds(interfaceId);

				if (ids != null)
				{
					callback(ids);
				}
				else
				{
					// A miss after waiting is reported as TimeoutException, while the immediate
					// misses use DeviceNotFoundException.
					exceptionCallback(new TimeoutException(string.Format("Interface '{0}' not found", interfaceId)));
				}
			});
		}

		/// <summary>
		/// Returns the cached object when there is one. In emulator mode the id must be an emulator
		/// name such as 'EmulatedOLTS'; an unknown name returns null and nothing is cached.
		/// </summary>
		public object FindHardwareByDeviceId(string deviceId, bool useEmulators = true)
		{
			if(_activeDevices.ContainsKey(deviceId))
			{
				return _activeDevices[deviceId];
			}

			if (useEmulators)
			{
				var emulator = CreateEmulator(deviceId);

				if (emulator == null)
				{
					return null;
				}
				else
				{
					_activeDevices.Add(deviceId, emulator);
					return emulator;
				}
			}
			else if(deviceId == _mpoDeviceId)
			{
				if (_activeDevices.ContainsKey(deviceId))
				{
					return _activeDevices[deviceId];
				}

				var deviceIdParts = deviceId.Split('|');

				var mpoSwitch = (IMPOSwitch)CreateHardwareByDeviceId(deviceIdParts[0]);

				// The OLTS half is split like any device id: index 1 is the address and index 2
				// the port, parsed as an int.
				var oltsParts = deviceIdParts[1].Split(':');
				var oltsAddress = oltsParts[1];
				var oltsPort = int.Parse(oltsParts[2]);

				var mpo = new GeminiMpoTesterEventDriven(
					_manager.CreateClientPipe(oltsAddress, oltsPort),
					mpoSwitch);
				_activeDevices.Add(deviceId, mpo);
			}

			return CreateHardwareByDeviceId(deviceId);
		}


		/// <summary>
		/// Parses 'hardwareId:address:port', opens a client pipe to that address and port, and
		/// caches the device. A non-numeric port makes int.Parse throw, and an id with fewer than
		/// three parts throws IndexOutOfRangeException. An unrecognised hardware id returns null
		/// and is not cached, so a later call tries again.
		/// </summary>
		private object CreateHardwareByDeviceId(string deviceId)
		{
			if (_activeDevices.ContainsKey(deviceId))
			{
				return _activeDevices[deviceId];
			}

			var deviceIdParts = deviceId.Split(':');

			var hardwareId = deviceIdParts[0];
			var deviceAddress = deviceIdParts[1];
			var devicePort = int.Parse(deviceIdParts[2]);

			var device = CreateDevice(hardwareId, _manager.CreateClientPipe(deviceAddress, devicePort));

			if (device != null)
			{
				_activeDevices.Add(deviceId, device);
			}

			return device;
		}

		/// <summary>
		/// Builds a new device on a new pipe and neither reads nor fills the cache.
		/// </summary>
		public object CreateDevice(string interfaceId, string address, int port)
		{
			return CreateDevice(interfaceId, _manager.CreateClientPipe(address, port));
		}

		/// <summary>
		/// IManifest and IModule both produce ModuleInformation. IMPO has no case here because the
		/// tester is assembled in FindHardwareByDeviceId; any unmatched id returns null.
		/// </summary>
		private static object CreateDevice(string interfaceId, FoundationPipe pipe)
		{
			if (interfaceId == GeminiDevices.IOLTS)
			{
				return new GeminiOlts(pipe);
			}

			if (interfaceId == GeminiDevices.IOPM)
			{
				return new GeminiOPM(pipe);
			}

			if (interfaceId == GeminiDevices.IOLS)
			{
				return new GeminiOLS(pipe);
			}

			if (interfaceId == GeminiDevices.IInstaller)
			{
				return new GeminiInstaller(pipe);
			}

			if (interfaceId == GeminiDevices.IManifest)
			{
				return new ModuleInformation(pipe);
			}

			if (interfaceId == GeminiDevices.IModule)
			{
				return new ModuleInformation(pipe);
			}

			if (interfaceId == GeminiDevices.IRogueDeviceLogFetchService)
			{
				return new GeminiLogCatReader(pipe);
			}

			if (interfaceId == GeminiDevices.IMPOSwitch)
			{
				return new FODMPOSwitch(pipe);
			}

			return null;
		}

		/// <summary>
		/// The names here must match those listed by AddEmulators; any other name returns null.
		/// </summary>
		private static object CreateEmulator(string emulatorId)
		{
			if (emulatorId == "EmulatedMPOSwitch")
			{
				return new EmulatedMPOSwitch();
			}

			if (emulatorId == "EmulatedMPO")
			{
				return new EmulatedMPOTester();
			}

			if (emulatorId == "EmulatedOLTS")
			{
				return new EmulatedOLTS();
			}

			if (emulatorId == "EmulatedOPM")
			{
				return new EmulatedOPM();
			}

			if (emulatorId == "EmulatedDataSource")
			{
				return new EmulatedDataSource();
			}

			if (emulatorId == "EmulatedOLS")
			{
				return new EmulatedOLS();
			}

			return null;
		}

		private void AddEmulators()
		{
			_emulators = new Dictionary<string, List<string>>();
			_emulators.Add(GeminiDevices.IMPO, new List<string>(1) { "EmulatedMPO" });
			_emulators.Add(GeminiDevices.IOLTS, new List<string>(1) { "EmulatedOLTS" });
			_emulators.Add(GeminiDevices.IOPM, new List<string>(1) { "EmulatedOPM" });
			_emulators.Add(GeminiDevices.IOLS, new List<string>(1) { "EmulatedOLS" });
			_emulators.Add(GeminiDevices.IMPOSwitch, new List<string>(1) { "EmulatedMPOSwitch" });
			// This key is a literal because GeminiDevices defines no IDataSource constant.
			_emulators.Add("IDataSource", new List<string>(1) { "EmulatedDataSource" });
		}

		/// <summary>
		/// Returns null instead of an empty list when nothing matches, which is why callers check
		/// both null and Count.
		/// </summary>
		private static List<string> GetHardwareIds(string interfaceId)
		{
			var interfaces = _manager.CopyOfInterfaces().Where(x => x.InterfaceId == interfaceId);

			var ids = new List<string>();

			foreach (var item in interfaces)
			{
				ids.Add(item.ToUID());
			}

			return ids.Count == 0 ? null : ids;
		}

		/// <summary>
		/// The first call constructs the singleton, which fetches the FoundationManager and fills
		/// the emulator table.
		/// </summary>
		public static GeminiHardwareFactory GetFactory()
		{
			return _singleton.Value;
		}
	}
}
