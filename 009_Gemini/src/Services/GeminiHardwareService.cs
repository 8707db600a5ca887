/*
 * Tracks which of three hardware interfaces (IOLS, IOPM, IOLTS) the hardware factory has reported,
 * and activates the engines that match a requested HardwareSelection. Start subscribes
 * OnDeviceFound to factory notifications; each found device fills its field, and a removal clears
 * all three and cancels any work in progress. RequestHardware checks the selection against a fixed
 * table built in the constructor and uses _isProcessing under _lock to refuse overlapping
 * requests. It then runs ProcessHardwareSelectionAsync, which picks engines by port and mode,
 * clears the activator and activates them. Outcomes reach listeners only through messenger
 * messages: activated, deactivated, canceled or error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gemini.Olts;
using LANLADOR.Foundation.Common;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;

namespace Gemini.Services
{
	public class GeminiHardwareService : IGeminiHardwareService
	{
		/// <summary>
		/// Format string handed to the logger, with the message or exception filling its
		/// placeholder.
		/// </summary>
		private const string TAG = "GeminiHardwareService: {0}";

		/// <summary>
		/// The three collections are filled once by SetUpHardwareSelections and share the same
		/// HardwareSelection instances. The list is searched with Equals, and the dictionaries are
		/// then indexed with the instance that InternalSelection returns.
		/// </summary>
		readonly List<HardwareSelection> _validSelections;
		readonly Dictionary<HardwareSelection, List<PhysicalPorts>> _selectionToPortMap;
		readonly Dictionary<HardwareSelection, GeminiModes> _selectionToModeMap;

		/// <summary>
		/// Set and cleared under _lock. It is true from an accepted RequestHardware until the
		/// finally block of ProcessHardwareSelectionAsync.
		/// </summary>
		private bool _isProcessing;
		private IOLS _ols;
		private IOPM _opm;
		private IOLTS _olts;
		private ILogger _logger;
		private IMessenger _messenger;
		private CancellationTokenSource _cancelSource;
		private List<OLTSEngine> _activatedEngines;
		/// <summary>
		/// Remembers the last accepted selection so OnDeviceFound can re-request it once all three
		/// devices are present again. Stop clears it.
		/// </summary>
		private HardwareSelection _previousRequest;
		/// <summary>
		/// When true, Stop runs after the request finishes, whatever its outcome, which removes the
		/// device listeners.
		/// </summary>
		private bool _stopOnComplete;

		/// <summary>
		/// Created together on the first GetReferencedDevice call and reused by later calls.
		/// </summary>
		private IDictionary<int, IList<OltsReferenceData>> _referenceData;
		private ReferencedDevice _referenceDevice;
		private object _lock = new object();

		public GeminiHardwareService(ILogger logger, IMessenger messenger)
		{
			_validSelections = new List<HardwareSelection>();
			_selectionToPortMap = new Dictionary<HardwareSelection, List<PhysicalPorts>>();
			_selectionToModeMap = new Dictionary<HardwareSelection, GeminiModes>();
			_isProcessing = false;
			_logger = logger;
			_messenger = messenger;
			SetUpHardwareSelections();
		}

		/// <summary>
		/// Does nothing until the factory is initialized. ActiveSelection is reset before
		/// subscribing, and registration errors are logged, not rethrown.
		/// </summary>
		public void Start()
		{
			if(!GeminiHardwareFactory.GetFactory().IsInitalized)
			{
				return;
			}
			ActiveSelection = null;
			try
			{
				GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(GeminiDevices.IOLS, OnDeviceFound);
				GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(GeminiDevices.IOPM, OnDeviceFound);
				GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(GeminiDevices.IOLTS, OnDeviceFound);
			}
			catch(Exception e)
			{
				_logger.Error("GeminiHardwareService.Start() Error: {0}", e);
			}
		}

		/// <summary>
		/// Unlike Start, listener removal here is not wrapped in a try. Both ActiveSelection and
		/// the remembered request are cleared, so nothing is re-requested after Stop.
		/// </summary>
		public void Stop()
		{
			if(!GeminiHardwareFactory.GetFactory().IsInitalized)
			{
				return;
			}

			GeminiHardwareFactory.GetFactory().RemoveInterfaceNotificationListener(GeminiDevices.IOLS, OnDeviceFound);
			GeminiHardwareFactory.GetFactory().RemoveInterfaceNotificationListener(GeminiDevices.IOLTS, OnDeviceFound);
			GeminiHardwareFactory.GetFactory().RemoveInterfaceNotificationListener(GeminiDevices.IOPM, OnDeviceFound);
			ActiveSelection = null;
			_previousRequest = null;
		}

		/// <summary>
		/// Returns null instead of a task when no device is known, so a caller awaiting the result
		/// must check it first. The token source is local, so CancelCurrentRequest cannot cancel
		/// this call.
		/// </summary>
		public System.Threading.Tasks.Task<bool> CleanSlateAsync()
		{
			//We don't need to wait on IOLS/IOLTS because we just pass off to OLS or IOLTS
			IEngineActivatorAsync activator = GetActivator();
			if(activator == null)
			{
				return null;
			}
			CancellationTokenSource source = new CancellationTokenSource();
			return activator.CleanSlateAysnc(source);
		}


		/// <summary>
		/// Throws for a selection not in the table. Returns false with no side effects while a
		/// request is running. Returns true as soon as processing starts, before activation has
		/// finished. The check-and-set is done under _lock so two concurrent callers cannot both
		/// start.
		/// </summary>
		public bool RequestHardware(HardwareSelection selection, bool stopOnComplete = false)
		{
			if(!ValidSelection(selection))
			{
				throw new InvalidHardwareSelectionException();
			}
			lock(_lock)
			{
				if(_isProcessing)
				{
					return false;
				}
				_isProcessing = true;
			}

			_previousRequest = selection;
			_stopOnComplete = stopOnComplete;

			// Each request gets a fresh token source, which CancelCurrentRequest or
			// OnDevicesRemoved can cancel.
			_cancelSource = new CancellationTokenSource();
			//This will never return a bool, its an "async void" and gets handled internally
			ProcessHardwareSelectionAsync(selection, _cancelSource);

			return true;
		}

		public void CancelCurrentRequest()
		{
			if (_cancelSource != null)
			{
				_cancelSource.Cancel();
			}
		}


		public bool IsProcessing
		{
			get
			{
				return _isProcessing;
			}
		}

		public List<OLTSEngine> ActivatedEngines
		{
			get
			{
				return _activatedEngines;
			}
		}

		public HardwareSelection ActiveSelection
		{
			get;
			private set;
		}

		/// <summary>
		/// Runs the activation pipeline, checking for cancellation between steps: find the
		/// activator, map the caller's selection to the table instance, fetch engines, pick those
		/// for the selection, look up the mode, clear the activator, then activate. Early returns
		/// on a missing activator, engines or mode report an error and leave success false. In that
		/// case finally only resets _isProcessing and honours _stopOnComplete.
		/// </summary>
		private async void ProcessHardwareSelectionAsync(object hardwareSelection, CancellationTokenSource cancelSource)
		{
			bool canceled = false;
			bool success = false;
			HardwareSelection selection = null;

			try
			{
				IEngineActivatorAsync activator = GetActivator();
				if(activator == null)
				{
					ErrorActivatingHardware(new HardwareNotFoundException());
					return;
				}
				cancelSource.Token.ThrowIfCancellationRequested();

				// Yields the stored table instance, carrying the requested Mode, so the dictionary
				// lookups below use the exact keys they were added with.
				selection = InternalSelection(hardwareSelection);
				cancelSource.Token.ThrowIfCancellationRequested();

				IList<OLTSEngine> engines = await activator.GetEnginesAsync(cancelSource);
				cancelSource.Token.ThrowIfCancellationRequested();
				List<OLTSEngine> enginesToActivate = GetEnginesForSelection(selection, engines, _selectionToPortMap);
				if(enginesToActivate == null)
				{
					ErrorActivatingHardware(new HardwareNotFoundException());
					return;
				}
				cancelSource.Token.ThrowIfCancellationRequested();

				// Manual is only a placeholder here. A selection missing from the mode map is
				// reported as an error and never activated.
				GeminiModes mode = GeminiModes.Manual;
				if(_selectionToModeMap.ContainsKey(selection))
				{
					mode = _selectionToModeMap[selection];
				}
				else
				{
					ErrorActivatingHardware(new InvalidHardwareSelectionException());
					return;
				}

				cancelSource.Token.ThrowIfCancellationRequested();
				//We don't need to wait on IOLS/IOLTS because we just pass off to OLS or IOLTS
				await activator.CleanSlateAysnc(cancelSource);

				cancelSource.Token.ThrowIfCancellationRequested();
				await activator.ActivateEnginesAsync(enginesToActivate, mode, cancelSource);

				// Assigned only after activation completes, so ActivatedEngines keeps the previous
				// list after a failure or cancel.
				_activatedEngines = enginesToActivate;
				success = true;

				return;
			}
			catch(OperationCanceledException)
			{
				canceled = true;
				return;
			}
			catch(Exception e)
			{
				ErrorActivatingHardware(e);
				return;
			}
			finally
			{
				// finally runs on every path, including the early returns, so _isProcessing is
				// always cleared and a later request can start.
				lock(_lock)
				{
					_isProcessing = false;
				}
				// At most one of the activated and canceled notifications is sent. Error paths
				// already sent their message in the catch or before returning.
				if(success && !canceled)
				{
					FinishHardwareActivation(selection);
				}

				if(canceled)
				{
					ActivationCanceled();
				}

				if(_stopOnComplete)
				{
					Stop();
				}
			}
		}

		private void ActivationCanceled()
		{
			_messenger.Send(new HardwareActivationCanceledMessage());
		}


		public void ErrorActivatingHardware(Exception exception)
		{
			_messenger.Send(new HardwareActivationErrorMessage(exception));
			_logger.Error(TAG, exception);
		}

		private void FinishHardwareActivation(HardwareSelection activatedSelection)
		{
			// The previous selection is announced as deactivated before the new one is announced
			// as activated. No deactivation is sent on the first activation.
			HardwareSelection tmp = ActiveSelection;
			ActiveSelection = activatedSelection;
			if(tmp != null)
			{
				_messenger.Send(new HardwareSelectionDeactivatedMessage(tmp));
			}
			_messenger.Send(new HardwareSelectionActivatedMessage(ActiveSelection));
		}

		private bool ValidSelection(HardwareSelection selection)
		{
			return _validSelections.Contains(selection);
		}

		/// <summary>
		/// Returns the table entry equal to the argument after copying the argument's Mode onto it.
		/// The entry is shared, so that Mode stays on it for later requests. Returns null when
		/// nothing matches.
		/// </summary>
		private HardwareSelection InternalSelection(object selection)
		{
			HardwareSelection hardwareSelection = null;
			foreach(HardwareSelection s in _validSelections)
			{
				if(s.Equals(selection))
				{
					hardwareSelection = s;
					hardwareSelection.Mode = (selection as HardwareSelection).Mode;
				}
			}
			return hardwareSelection;
		}

		/// <summary>
		/// Priority is OLS, then OPM, then OLTS: the first known device acts as the activator. Null
		/// means no device has been found.
		/// </summary>
		private IEngineActivatorAsync GetActivator()
		{
			if(_ols != null)
			{
				return _ols as IEngineActivatorAsync;
			}
			if(_opm != null)
			{
				return _opm as IEngineActivatorAsync;
			}
			if(_olts != null)
			{
				return _olts as IEngineActivatorAsync;
			}
			return null;
		}

		/// <summary>
		/// A notification with created false counts as removal of every device, whatever its id. A
		/// found device is fetched from the factory cache by its interface id.
		/// </summary>
		private void OnDeviceFound(string id, string address, int port, bool created)
		{
			if (!created)
			{
				OnDevicesRemoved();
				return;
			}
			if(id == GeminiDevices.IOLS)
			{
				_ols = GetDevice<IOLS>(GeminiDevices.IOLS);
			}
			if(id == GeminiDevices.IOPM)
			{
				_opm = GetDevice<IOPM>(GeminiDevices.IOPM);
			}
			if(id == GeminiDevices.IOLTS)
			{
				_olts = GetDevice<IOLTS>(GeminiDevices.IOLTS);
			}
			// The remembered request is re-sent only when all three devices are known, nothing is
			// active and no request is running. That is the state after a removal that cleared
			// ActiveSelection, followed by all three devices reappearing.
			if(_opm != null && _ols != null && _olts != null && ActiveSelection == null && _previousRequest != null && IsProcessing == false)
			{
				_logger.Info(TAG, "Making a request for previously selected hardware");
				RequestHardware(_previousRequest);
			}

			_logger.Error(TAG, "Unknown device was found");
		}

		/// <summary>
		/// Cancels a running request, forgets all three devices and announces the current selection
		/// as deactivated. That selection is null if nothing was active.
		/// </summary>
		private void OnDevicesRemoved()
		{
			if(_isProcessing)
			{
				_cancelSource.Cancel();
			}

			_ols = null;
			_opm = null;
			_olts = null;

			_messenger.Send(new HardwareSelectionDeactivatedMessage(ActiveSelection));
			ActiveSelection = null;
		}

		/// <summary>
		/// Each getter returns its device only when the active selection includes that hardware,
		/// and null otherwise.
		/// </summary>
		public IOLS GetOls()
		{
			if(ActiveSelection == null || !ActiveSelection.HasOls)
			{
				return null;
			}
			return _ols;
		}

		public IOPM GetOpm()
		{
			if(ActiveSelection == null || !ActiveSelection.HasOpm)
			{
				return null;
			}
			return _opm;
		}

		/// <summary>
		/// Also returns the OLTS device for a manual ORL selection, which activates on the same
		/// ports as OLTS.
		/// </summary>
		public IOLTS GetOlts()
		{
			if(ActiveSelection == null || (!ActiveSelection.HasOlts && !ActiveSelection.HasManualOrl))
			{
				return null;
			}
			return _olts;
		}

		public object GetReferencedDevice()
		{
			if(_referenceData == null)
			{
				_referenceData = new Dictionary<int, IList<OltsReferenceData>>();
				_referenceDevice = new ReferencedDevice(_referenceData, true);
			}
			return _referenceDevice;
		}

		/// <summary>
		/// Uses the first cached device id for the interface and casts the factory's result to T.
		/// </summary>
		static T GetDevice<T>(string interfaceName) where T : IEngineActivator
		{
			IList<string>deviceIDs = GeminiHardwareFactory.GetFactory().CheckCacheForDeviceIdByInterfaceId(interfaceName);
			return (T)GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(deviceIDs[0], false);
		}

		/*
		 * We cannot make a dictionary of HardwareSelection objects to List<OLTSPorts>
		 * because we cannot generate the same hashcode for HardwareSelection objects we
		 * will encounter after instanciating the HardwareSelection.
		 *
		 * We'll just dual objects, a list of valid HardwareSelection results and
		 * a dictionary of Selections to a list of OLTSPorts and a dictionary
		 * of Selections to Modes.
		 */
		private void SetUpHardwareSelections()
		{
			//OPM Only, OLTS Port, only works in Dual Power Modes.
			HardwareSelection opm = new HardwareSelection(){HasOpm = true};//OPM allows only OLS, so OLS Mode is Dual Power
			// Each selection is added to all three collections as the same instance, so the
			// dictionary keys are the objects InternalSelection hands back.
			_validSelections.Add(opm);
			_selectionToPortMap.Add(opm, new List<PhysicalPorts>() { PhysicalPorts.Left });
			_selectionToModeMap.Add(opm, GeminiModes.Manual);

			//OLS Only, OLTS Ports, only works in Dual Power Modes.
			HardwareSelection ols = new HardwareSelection(){HasOls = true};
			_validSelections.Add(ols);
			_selectionToPortMap.Add(ols, new List<PhysicalPorts>() { PhysicalPorts.Left, PhysicalPorts.Right});
			_selectionToModeMap.Add(ols, GeminiModes.Manual);

			//OPM and OLS with OLTS Ports, only works in Dual Power Modes.
			HardwareSelection opmOls = new HardwareSelection(){HasOpm = true, HasOls = true};
			_validSelections.Add(opmOls);
			_selectionToPortMap.Add(opmOls, new List<PhysicalPorts>() { PhysicalPorts.Left, PhysicalPorts.Right});
			_selectionToModeMap.Add(opmOls, GeminiModes.Manual);


			//OLTS Only, only works in Single Power Modes.
			HardwareSelection olts = new HardwareSelection(){HasOlts = true};
			_validSelections.Add(olts);
			_selectionToPortMap.Add(olts, new List<PhysicalPorts>() { PhysicalPorts.Right, PhysicalPorts.LeftCenter});
			// Only the OLTS-only selection uses AutoTest; every other selection activates in
			// Manual mode.
			_selectionToModeMap.Add(olts, GeminiModes.AutoTest);

			//Manual Orieng, only works in Dual Power Modes.
			HardwareSelection manualOrl = new HardwareSelection(){HasManualOrl = true};
			_validSelections.Add(manualOrl);
			_selectionToPortMap.Add(manualOrl, new List<PhysicalPorts>() { PhysicalPorts.Right, PhysicalPorts.LeftCenter});
			_selectionToModeMap.Add(manualOrl, GeminiModes.Manual);
		}

		/// <summary>
		/// Gets the OLTS engine matching the hardware selection.
		/// </summary>
		static List<OLTSEngine> GetEnginesForSelection(HardwareSelection selection, IList<OLTSEngine> engines, IDictionary<HardwareSelection, List<PhysicalPorts>> map)
		{
			// Returns null, not an empty list, when the selection is null, unmapped or matches no
			// engine. The caller turns that into HardwareNotFoundException.
			if(selection == null)
			{
				return null;
			}
			if(!map.ContainsKey(selection))
			{
				return null;
			}

			List<PhysicalPorts> ports = map[selection];
			List<OLTSEngine> match = new List<OLTSEngine>();

			// Scans ports in table order and, for each port, engines in list order, keeping at
			// most one engine per port. For example, OLS-only with Mode BOTH and engines on Left
			// and Right yields [Left engine, Right engine]. A port with no fitting engine is
			// skipped.
			foreach(var p in ports)
			{
				foreach(OLTSEngine e in engines)
				{
					if(e.Port == p)
					{
						// BOTH accepts an engine of any mode on the port. The break
						// keeps only the first fitting engine per port.
						if(e.ModeType == selection.Mode || selection.Mode == EngineModeType.BOTH)
						{
							match.Add(e);
							break;
						}
					}
				}
			}

			if(match.Count == 0)
			{
				return null;
			}
			return match;
		}

		/// <summary>
		/// Provides the available backend engines based off the currently selected hardware.
		/// </summary>
		/// <returns>The available engines.</returns>
		public async System.Threading.Tasks.Task<IList<OLTSEngine>> GetAvailableEngines()
		{
			// Unlike activation, a missing device yields an empty list plus an error message
			// instead of null.
			IEngineActivatorAsync activator = GetActivator();
			if (activator == null)
			{
				ErrorActivatingHardware(new HardwareNotFoundException());
				return new List<OLTSEngine>();
			}
			return await activator.GetEnginesAsync(new CancellationTokenSource());
		}

	}
}
