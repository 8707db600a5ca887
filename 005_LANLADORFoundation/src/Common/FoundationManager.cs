using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Process-wide singleton, reached only through GetManager. Initialize must run once before
	/// pipes, discovery or data links are used.
	/// </summary>
	public sealed class FoundationManager : IFoundationManager
	{
		/// <summary>
		/// Lazy creates the instance on first GetManager call, and that creation is thread safe.
		/// </summary>
		private static readonly Lazy<FoundationManager> _singleton = new Lazy<FoundationManager> (() => new FoundationManager ());

		private OnInitializedListener _initCallback;
		private OnErrorCallback _initErrorCallback;
		private OnAddressRemovedListener _addressRemovedListener;
		private OnAddressAddedListener _addressAddedListener;
		private OnDataLinkCreatedListener _dataLinkCreatedListener;
		private OnDataLinkClosedListener _dataLinkClosedListener;
		private OnDataLinkCreationFailedListener _dataLinkFailedListener;

		private bool _initialized;
		private FoundationDiscoverPolicy _discoveryPolicy;
		private IDataLinkCreator _creator;

		/// <summary>
		/// Static so GetRouter can hand out the router without the instance; it stays null until
		/// Initialize runs.
		/// </summary>
		private static FoundationRouter _router;

		/// <summary>
		/// Listeners set before this call are passed to the creator here, and later setters forward
		/// to it directly. A second call throws even before init finishes, because _initialized
		/// becomes true only in FinishInit.
		/// </summary>
		public void Initialize (IDataLinkCreator creator)
		{
			if (_initialized) {
				throw new InvalidFoundationStateException ("Foundation has already been initialized");
			}

			if (creator == null) {
				throw new ArgumentNullException ("creator");
			}

			_creator = creator;

			// The router starts with an empty address; a real address arrives later through
			// AddressAdded, which completes initialization.
			_router = new FoundationRouter ("");
			_creator.SetOnDataLinkCreatedListener (_dataLinkCreatedListener);
			_creator.SetOnDataLinkCreationFailedListener (_dataLinkFailedListener);
			
			try {
				_router.SetAddressAddedListener (AddressAdded);
				_router.SetAddressRemovedListener (AddressRemoved);
				_router.Initialize ();
			} catch (Exception ex) {
				// Router start-up failures go to the error callback instead of the caller. If no
				// error listener was set, this line throws NullReferenceException.
				_initErrorCallback (ex.Message, ErrorType.GenericError);
			}
		}

		public bool IsInitialized {
			get { return _initialized; }
		}

		public FoundationPipe CreateClientPipe (string destinationAddress, int destinationPort)
		{
			return _router.CreateClientPipe (destinationAddress, destinationPort);
		}

		/// <summary>
		/// Needs discovery, which exists only after FinishInit; called earlier, _discoveryPolicy is
		/// null and this throws.
		/// </summary>
		public FoundationPipe CreateServicePipe (string interfaceId, int localPort, string description = "")
		{
			var pipe = _router.CreateServicePipe (localPort);
			pipe.InterfaceId = interfaceId;
			_discoveryPolicy.AddLocalInterface (interfaceId, localPort, description);
			return pipe;
		}

		public void AddOnInterfaceNotification (string interfaceId, OnInterfaceNotificationListener callback)
		{
			_discoveryPolicy.AddOnInterfaceNotification (interfaceId, callback);
		}

		public void RemoveOnInterfaceNotification (string interfaceId, OnInterfaceNotificationListener callback)
		{
			_discoveryPolicy.RemoveOnInterfaceNotification (interfaceId, callback);
		}

		public void RemoveAllInterfaceNotifications(string interfaceId)
		{
			_discoveryPolicy.RemoveAllInterfaceNotificaitons(interfaceId);
		}

		/// <summary>
		/// The callback will be invoked when the initialization procedure on the Foundation is complete.This involves setting the IP address.
		/// </summary>
		/// <param name="callback">The callback to be invoked when the FoundationManager has completed initialization.</param>
		public void SetOnInitializedCompleteListener (OnInitializedListener callback)
		{
			_initCallback = callback;
		}

		/// <summary>
		/// This callback will be invoked when a fatal error has occurred initializing the Foundation.
		/// The error cannot be recovered from.
		/// </summary>
		/// <param name="callback">The callback to be called when there is an error with the Foundation</param>
		public void SetOnInitializedErrorListener (OnErrorCallback callback)
		{
			_initErrorCallback = callback;
		}

		public void SetOnDataLinkCreatedListener (OnDataLinkCreatedListener callback)
		{
			_dataLinkCreatedListener = callback;
			if (_creator != null) {
				_creator.SetOnDataLinkCreatedListener (callback);
			}
		}

		public void SetOnDataLinkClosedListener (OnDataLinkClosedListener callback)
		{
			_dataLinkClosedListener = callback;
			// Before Initialize _router is still null; the stored listener is applied to the
			// router when init finishes.
			if (_router != null) {
				_router.SetOnDataLinkClosedListener (_dataLinkClosedListener);
			}
		}

		public void SetOnDataLinkCreationFailedListener (OnDataLinkCreationFailedListener callback)
		{
			_dataLinkFailedListener = callback;
			if (_creator != null) {
				_creator.SetOnDataLinkCreationFailedListener (callback);
			}
		}

		public void SetOnAddressAddedListener (OnAddressAddedListener callback)
		{
			_addressAddedListener = callback;
		}

		public void SetOnAddressRemovedListener (OnAddressRemovedListener callback)
		{
			_addressRemovedListener = callback;
		}

		public void ClearDiscoveryInformation ()
		{
			_discoveryPolicy.ClearDiscoveryInformation ();
		}

		/// <summary>
		/// Updates all tables.
		/// </summary>
		public void RequestDiscoveryUpdate ()
		{
			_discoveryPolicy.RequestDiscoveryUpdate ();
		}

		/// <summary>
		/// Returns a snapshot of the current list of Interfaces in the system. There is no granularity for liveness. 
		/// If the interface suddenly disappears, a client expecting this service will attempt to negotiate with the
		/// interface using this list and an exception will be thrown in a create data link callback or 
		/// an event triggered on an established Data Link.
		/// To be notified of changes to a particular Interface use <see cref="AddOnInterfaceNotification"/> to set a
		/// callback and then immediately after call <see cref="RequestDiscoveryUpdate"/>
		/// </summary>
		/// <returns>The list of Interfaces as of the last update</returns>
		public IList<InterfaceItem> CopyOfInterfaces ()
		{
			return _discoveryPolicy.CopyOfInterfaces ();
		}

		public static IFoundationRouter GetRouter()
		{
			return _router;
		}

		public void CreateDataLink(string type, params object[] args)
		{
			// The creator gets one two-element array: the type and the args array nested inside
			// it, not a flattened list.
			_creator.CreateDataLink(new object[]{ type, args });
		}

		public void StartDataLinkWatcher(string type, params object[] args)
		{
			_creator.StartDataLinkWatcher(new object[]{ type, args });
		}

		public void StopDataLinkWatcher()
		{
			_creator.StopDataLinkWatcher();
		}

		/// <summary>
		/// Runs once, on the first address, and builds discovery on the reserved service port 100.
		/// </summary>
		private void FinishInit (string routerAddress)
		{
			/* the FoundationManager uses the Routers SERVICE pipes to handle discovery. 
			 * This creates a conflict of sorts where calling router.CreateServicePipe will not be
			 * notified of messages for the "second" service pipe.
			 * Create a service pipe for the discovery policy if it was created then let the discovery policy
			 * consume its messages. */
			var managerServicePipe = _router.CreateServicePipe (100);
			_discoveryPolicy = new FoundationDiscoverPolicy (managerServicePipe, routerAddress);

			// When a local service pipe closes, its interface is withdrawn from discovery. Client
			// pipes have no InterfaceId and are skipped.
			_router.SetOnPipeClosedListener ((FoundationPipe closedPipe) => {
				if(closedPipe.InterfaceId != null) 
				{
					_discoveryPolicy.RemoveLocalInterface(closedPipe.InterfaceId, closedPipe.LocalPort);
				}
			});

			_initialized = true;
			// _initCallback may be null if no init listener was set; it is cleared so it fires
			// only once.
			if (_initCallback != null) {
				_initCallback ();
			}
			_initCallback = null;
		}

		/// <summary>
		/// Managers need an IP Address ther can assign to instances of DataLinks.
		/// DataLink instances use the address assigned by the AddressManager
		/// to create outgoing virtual connections and process incoming connections
		/// on that address.
		/// </summary>
		private void AddressAdded (string newAddress)
		{
			Logger.GetLogger ().Log ("[FoundationManager::AddressAdded]: {0}", newAddress);

			// Init finishes on the first address, whether or not an init listener is set.
			if (false == _initialized) {
				FinishInit (newAddress);
				// Reapplied because a closed listener set before init went to the router before it
				// had any address.
				_router.SetOnDataLinkClosedListener (_dataLinkClosedListener);
			}

			if (_addressAddedListener != null) {
				_addressAddedListener (newAddress);
			}


			// It appears that in reconnect scenarios that discovery doesn't happen. Give the network 
			// connection a second to settle then ask for an update from the routers detect devices.
			Task.Factory.StartNew (() => {
				Task.Delay (2000).Wait ();
				RequestDiscoveryUpdate ();
			});
		}

		private void AddressRemoved(string address) 
		{
			Logger.GetLogger().Log("[FoundationManager::AddressRemoved]: {0}", address);

			if(_addressRemovedListener != null) 
			{
				_addressRemovedListener(address);
			}

			// Throws NullReferenceException if an address is removed before init created the
			// discovery policy.
			_discoveryPolicy.RemoveAddress(address);
		}

		/// <summary>
		/// Returns the single instance of the FoundationManager. This is the only way to get a FoundationManager.
		/// </summary>
		/// <returns>The manager.</returns>
		public static FoundationManager GetManager ()
		{
			return _singleton.Value;
		}
	}
}
