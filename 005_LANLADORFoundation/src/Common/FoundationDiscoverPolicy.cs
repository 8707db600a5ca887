/*
 * Keeps a table of announced interfaces, keyed by device address, and keeps it in step with peers
 * through four pipe events: an interface added, an interface removed, a discovery request, and a
 * discovery response carrying one device's full list. Local interfaces live under the local
 * address entry, which the constructor creates and ClearDiscoveryInformation keeps. Listeners
 * subscribe per interface ID and are called with true or false as entries appear or vanish, either
 * directly from the add and remove messages or through FireInterfaceChangedEvent, which compares
 * an old and a new list. The lock object guards the table and the listener map, and every listener
 * call shown is made after the lock is released.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANLADOR.Foundation.Common
{
    internal class FoundationDiscoverPolicy
    {
	    /// <summary>
	    /// Event transport; the constructor subscribes the four message handlers to it.
	    /// </summary>
	    private FoundationPipe _pipe = null;
        /// <summary>
        /// Maps a device address to the interfaces on that device. ClearDiscoveryInformation
        /// replaces the whole dictionary, which is why locking uses the separate _lock object
        /// instead of this reference.
        /// </summary>
        private Dictionary<string, IList<InterfaceItem>> _interfaces;
        /// <summary>
        /// Maps an interface ID to the listeners told whenever an interface with that ID appears or
        /// disappears on any device.
        /// </summary>
        private readonly Dictionary<string, List<OnInterfaceNotificationListener>> _notifications;
        private readonly string _localAddress;
        /// <summary>
        /// Guards both _interfaces and _notifications.
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Event IDs registered on the pipe; peers must send these exact strings for their messages
        /// to reach the matching handler.
        /// </summary>
        private const string NEW_INTERFACE = "json.com.elbetor.autodiscovery.newinterface";
        private const string REMOVE_INTERFACE = "json.com.elbetor.autodiscovery.removeinterface";
        private const string DISCOVERY_REQUEST = "json.com.elbetor.autodiscovery.request";
        private const string DISCOVERY_RESPONSE = "json.com.elbetor.autodiscovery.response";

        /// <summary>
        /// Keys of the string maps that JSONFormatter turns into bytes. A discovery message
        /// additionally uses the text indexes "0" to count-1 as keys.
        /// </summary>
        private const string ITEM_KEY = "item";
        private const string COUNT_KEY = "count";
        private const string ADDRESS_KEY = "address";
        private const string DESCRIPTION_KEY = "description";
        private const string PORT_KEY = "port";
        private const string INTERFACE_KEY = "interface";


        /// <summary>
        /// Initializes a new instance of the <see cref="LANLADOR.Foundation.Common.FoundationDiscoverPolicy"/> class.
        /// </summary>
        /// <param name="pipe">The foundation pipe to use.</param>
        /// <param name="localAddress">The local IP address</param>
        public FoundationDiscoverPolicy(FoundationPipe pipe, string localAddress)
        {
            _pipe = pipe;
            _localAddress = localAddress;
            _interfaces = new Dictionary<string, IList<InterfaceItem>>();
            // Every local add, remove and discovery reply indexes this entry, so it must exist
            // first. A null localAddress makes this Add throw ArgumentNullException.
            _interfaces.Add(localAddress, new List<InterfaceItem>()); // We add our own address, if we have any
            _notifications = new Dictionary<string, List<OnInterfaceNotificationListener>>();

            // Each handler receives the event ID, the sender's address and port, and the payload
            // bytes.
            _pipe.AddFoundationEventListener(NEW_INTERFACE, NewInterfaceMessage);
			_pipe.AddFoundationEventListener (REMOVE_INTERFACE, RemoveInterfaceMessage);
			_pipe.AddFoundationEventListener (DISCOVERY_REQUEST, DiscoveryRequest);
			_pipe.AddFoundationEventListener (DISCOVERY_RESPONSE, DiscoveryResponse);

			_lock = new object();
        }

        /// <summary>
        /// Adds an interface on the current local device.
        /// </summary>
        /// <param name="interfaceId">The interface's ID.</param>
        /// <param name="port">The port that the interface is listening on.</param>
        /// <param name="description">The description of the interface.</param>
        public void AddLocalInterface(string interfaceId, int port, string description)
        {
			// Create a key-value pair dictionary where the ITEM_KEY will point to a serialized InterfaceItem
			Dictionary<string, string> keys = null;

			// The table change and the serialization happen under the lock, while the pipe write
			// happens after it, so the write never holds the lock.
			lock (_lock)
			{
				InterfaceItem item = new InterfaceItem {Address = this._localAddress, Description = description, Port = port, InterfaceId = interfaceId};
				// No duplicate check is made, so adding the same ID and port twice stores two
				// entries.
				_interfaces[this._localAddress].Add(item);
				keys = new Dictionary<string, string> { {ITEM_KEY, FromInterfaceItem(item)} };
			}
					
			// Peers receive the serialized item under ITEM_KEY, and their NewInterfaceMessage
			// parses it back.
			_pipe.WriteEvent("*", NEW_INTERFACE, JSONFormatter.ToBytes(keys));
        }

        /// <summary>
        /// Removes an interface from the current local device.
        /// </summary>
        /// <param name="interfaceId">The interface's identifier.</param>
        /// <param name="port">The port where the interface is listening.</param>
        public void RemoveLocalInterface(string interfaceId, int port)
        {
			Dictionary<string, string> keys = new Dictionary<string, string>();

			lock(_lock)
			{
				// Matches on both ID and port, so one ID registered on several ports is removed
				// one port at a time.
				InterfaceItem item = _interfaces[this._localAddress].FirstOrDefault(x => x.InterfaceId == interfaceId && x.Port == port);
				_interfaces[this._localAddress].Remove(item);

				keys.Add(ITEM_KEY, FromInterfaceItem(item));
			}
					
			_pipe.WriteEvent("*", REMOVE_INTERFACE, JSONFormatter.ToBytes(keys));
        }

        /// <summary>
        /// Clears all information about all interfaces from all devices.
        /// </summary>
        public void ClearDiscoveryInformation()
        {
			lock(_lock)
			{
                // preserve our local interfaces, clear the rest
                var local = _interfaces[this._localAddress];
                // A new dictionary is built, and the existing local list object is put back into
                // it. Remote entries are dropped without any listener being called.
                _interfaces = new Dictionary<string, IList<InterfaceItem>>();
                _interfaces.Add(this._localAddress, local);
			}	
        }

        /// <summary>
        /// Returns a copy of all interfaces.
        /// </summary>
        /// <returns>The copy of the interfaces.</returns>
        public IList<InterfaceItem> CopyOfInterfaces()
        {
            // Flattens every device's list into one new list, so callers can enumerate it while
            // handlers change the table.
            var retval = new List<InterfaceItem>();

            lock(_lock)
            {               
                foreach (KeyValuePair<string, IList<InterfaceItem>> entry in _interfaces)
                {
                    foreach (var item in entry.Value)
                    {
                        retval.Add(item);
                    }   
                }
            }

            return retval;
        }

        /// <summary>
        /// Adds a callback for an interface.
        /// </summary>
        /// <param name="interfaceId">The Interface Id.</param>
        /// <param name="callback">The callback</param>
        public void AddOnInterfaceNotification(string interfaceId, OnInterfaceNotificationListener callback)
        {
			// register the callback

        	lock(_lock)
			{
				// Several listeners may share one ID. The same callback added twice is stored
				// twice and called twice.
				if (_notifications.ContainsKey (interfaceId)) {
					_notifications [interfaceId].Add (callback);
				} else {
					_notifications.Add (interfaceId, new List<OnInterfaceNotificationListener> { callback });
				}
			}

			// call it for every client that has already registered (a copy, as a discovery response may change them meanwhile)
				foreach (InterfaceItem item in CopyOfInterfaces())
				{
					// Replays current matches with true, so a late subscriber learns of interfaces
					// announced before it registered.
					if (interfaceId.Equals (item.InterfaceId)) 
					{
						callback (item.InterfaceId, item.Address, item.Port, true);
					}
				}
        }

        /// <summary>
        /// Removes a callback for an interface.
        /// </summary>
        /// <param name="interfaceId">The interface ID</param>
        /// <param name="callback">The callback to remove</param>
        public void RemoveOnInterfaceNotification(string interfaceId, OnInterfaceNotificationListener callback)
        {
        	lock (_lock)
			{
				// Unknown IDs are ignored. An emptied list stays in the map.
				if (!_notifications.ContainsKey (interfaceId))
					return;

				_notifications [interfaceId].Remove (callback);
			}
        }

        /// <summary>
        /// Removes all callbacks for an interface.
        /// </summary>
        /// <param name="interfaceId">The interface Id</param>
        public void RemoveAllInterfaceNotificaitons(string interfaceId)
        {
			lock(_lock)
			{
				if (_notifications.ContainsKey (interfaceId)) {
					// Drops every listener for the ID without calling any of them.
					_notifications.Remove (interfaceId);
				}
			}
        }

        /// <summary>
        /// DiscoveryRequest never reads this payload. Peers answer with DISCOVERY_RESPONSE, which
        /// DiscoveryResponse handles.
        /// </summary>
        public void RequestDiscoveryUpdate()
        {
			_pipe.WriteEvent ("*", DISCOVERY_REQUEST, new byte[]{ 0 });

			Logger.GetLogger ().Log ("[FoundationDiscoverPolicy::RequestDiscoveryUpdate] Discovery Request Sent.");
        }

    	/// <summary>
    	/// Replaces the stored list for the responding device with the list in the message, then
    	/// reports the difference to listeners.
    	/// </summary>
    	private void DiscoveryResponse (string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			Logger.GetLogger ().Log ("[FoundationDiscoverPolicy::DiscoveryResponse] Enter.");

			IList<InterfaceItem> oldInterfaces = null;
			IList<InterfaceItem> newInterfaces = null;

			lock(_lock)
			{
				newInterfaces = new List<InterfaceItem> (); // retrieved interfaces for address

				Dictionary<string, string> items = JSONFormatter.FromBytes (data);
				// Payload layout: COUNT_KEY holds n, ADDRESS_KEY the device, and keys "0" to n-1
				// one serialized item each. For example, a count of "2" reads keys "0" and "1". A
				// missing key throws KeyNotFoundException.
				int count = int.Parse (items [COUNT_KEY]);
				// The device key is taken from the payload, not from the sourceAddress parameter.
				string resource = items [ADDRESS_KEY];

				for (int i = 0; i < count; i++) {
					newInterfaces.Add (FromString (items [i.ToString ()]));
				}

				// oldInterfaces stays null on a device's first response. FireInterfaceChangedEvent
				// treats null as an empty list, so every item is then reported as new.
				if (_interfaces.ContainsKey (resource)) {
					oldInterfaces = _interfaces [resource];
				}

				if (_interfaces.ContainsKey (resource)) {
					_interfaces [resource] = newInterfaces;
				} else {
					_interfaces.Add (resource, newInterfaces);
				}
			}

		    FireInterfaceChangedEvent(oldInterfaces, newInterfaces);
		}

		/// <summary>
		/// Replies only when this device has at least one local interface; otherwise peers get no
		/// answer.
		/// </summary>
		private void DiscoveryRequest (string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			Logger.GetLogger ().Log ("[FoundationDiscoverPolicy::DiscoveryRequest] Enter.");

			if (!this._interfaces.ContainsKey (this._localAddress) || this._interfaces [this._localAddress].Count <= 0) {
				Logger.GetLogger ().Log ("[FoundationDiscoverPolicy::DiscoveryRequest] No Interfaces. Exiting.");
				return;
			}

			Dictionary<string, string> data2 = null;

			lock(_lock)
			{
				IList<InterfaceItem> interfaces = this._interfaces [this._localAddress];
				// Builds the same count, address and index layout that DiscoveryResponse parses.
				data2 = new Dictionary<string, string> {{COUNT_KEY, interfaces.Count.ToString ()}, {ADDRESS_KEY, this._localAddress}};

				for (int i = 0; i < interfaces.Count; i++) {
					data2.Add (i.ToString (), FromInterfaceItem (interfaces [i]));
				}
			}

			if (data2 != null)
				_pipe.WriteEvent ("*", DISCOVERY_RESPONSE, JSONFormatter.ToBytes (data2));
		}

		/// <summary>
		/// Forgets every interface of one device and tells listeners which interface IDs are gone.
		/// </summary>
		public void RemoveAddress (string address)
		{
			Logger.GetLogger ().Log ("[FoundationDiscoverPolicy::RemoveAddress] Enter.");

			// This snapshot covers all devices, so the later comparison reports only the IDs that
			// were removed.
			IList<InterfaceItem> currentInterfaces = this.CopyOfInterfaces ();
			IList<string> itemsToRemove = new List<string>();

			IList<InterfaceItem> newInterfaces;

			lock(_lock)
			{
				if (_interfaces.ContainsKey (address)) {
					IList<InterfaceItem> value = this._interfaces [address];

					if (value != null) {
						foreach (InterfaceItem value2 in value) {
							itemsToRemove.Add (value2.InterfaceId);
						}
					}

					_interfaces.Remove (address);
				}

				// Items are filtered by interface ID across all devices, not by address.
				newInterfaces = currentInterfaces.Where (old => !itemsToRemove.Contains(old.InterfaceId)).ToList();
			}

			FireInterfaceChangedEvent (currentInterfaces, newInterfaces);
		}

		/// <summary>
		/// Stores a peer's announced item unless the same address already has an entry on that
		/// port. It then calls that ID's listeners with true, even when the entry already existed.
		/// </summary>
		private void NewInterfaceMessage (string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			Logger.GetLogger().Log("[NewInterfaceMessage] Source: {0}:{1}", sourceAddress, sourcePort);
		
			Dictionary<string, string> items = JSONFormatter.FromBytes (data);
			// A payload without ITEM_KEY is taken as a flat item: the whole map is re-serialized
			// and parsed as one InterfaceItem.
			var interfaceItemAsString = items.ContainsKey(ITEM_KEY) ? items[ITEM_KEY] : JSONFormatter.ToString(items);

			InterfaceItem interfaceItem = FromString (interfaceItemAsString);

			Logger.GetLogger().Log("[NewInterfaceMessage] {0}:{1} {2}", interfaceItem.Address, interfaceItem.Port, interfaceItem.InterfaceId);

		    lock (_lock)
		    {
                bool exists = false;

		        // The table key comes from the item's own Address, not from sourceAddress.
		        if (!_interfaces.ContainsKey(interfaceItem.Address))
		        {
                    _interfaces.Add(interfaceItem.Address, new List<InterfaceItem>());
		        }
                else
                {
                    foreach (var i in _interfaces[interfaceItem.Address])
                    {
                        // The duplicate check compares only the port. A different interface ID on
                        // a port already used at that address is therefore not stored.
                        if (i.Port == interfaceItem.Port)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
		        
		        if (!exists)
                {
		            _interfaces[interfaceItem.Address].Add(interfaceItem);
		        }

		    }

			if (_notifications.ContainsKey (interfaceItem.InterfaceId)) {
				foreach (OnInterfaceNotificationListener interfaceId in _notifications[interfaceItem.InterfaceId]) 
				{
					Logger.GetLogger().Log("[NewInterfaceMessage] Firing InterfaceNotification: {0}", interfaceItem.InterfaceId);
                    interfaceId(interfaceItem.InterfaceId, interfaceItem.Address, interfaceItem.Port, true);
				}
			}
		}

		/// <summary>
		/// Removes entries that match address, ID and port, then calls that ID's listeners with
		/// false. An unknown address returns before any listener is called.
		/// </summary>
		private void RemoveInterfaceMessage (string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			Logger.GetLogger().Log("RemoveInterfaceMessage");
			Dictionary<string, string> items = JSONFormatter.FromBytes (data);
			var item = items [ITEM_KEY];
			var iitem = FromString(item);

			lock(_lock)
			{
				if (!_interfaces.ContainsKey (iitem.Address)) {
					return;
				}

				// ToList copies the matches first, so removing them does not disturb the
				// enumeration.
				foreach (InterfaceItem x in this._interfaces [iitem.Address].Where(x => x.InterfaceId == iitem.InterfaceId && x.Port == iitem.Port).ToList()) {
					_interfaces [iitem.Address].Remove (x);
				}
			}

			if (_notifications.ContainsKey (iitem.InterfaceId)) {
				foreach (OnInterfaceNotificationListener interfaceId in _notifications [iitem.InterfaceId]) {
					interfaceId (iitem.InterfaceId, iitem.Address, iitem.Port, false);
				}
			}
		}

		/// <summary>
		/// Serializes one item as a flat string map: description, port as decimal text, address and
		/// interface ID.
		/// </summary>
		private static string FromInterfaceItem (InterfaceItem item)
		{
			Dictionary<string, string> items = new Dictionary<string, string> { {DESCRIPTION_KEY, item.Description}, {PORT_KEY, item.Port.ToString ()}, {ADDRESS_KEY, item.Address}, {INTERFACE_KEY, item.InterfaceId} };
			return JSONFormatter.ToString (items);
		}

		private static InterfaceItem FromString (string data)
		{
			Dictionary<string, string> items = JSONFormatter.FromString (data);

			int port;
			try {
				// The port may arrive as text such as "8080.0". int.Parse throws on it, so the
				// fallback parses a float and truncates, giving 8080.
				port = int.Parse (items [PORT_KEY]);
			}
			catch (System.Exception) {
				port = (int)float.Parse (items [PORT_KEY]);
			}

		    var interfaceItem1 = new InterfaceItem
		    {
		        Description = items[DESCRIPTION_KEY],
		        Port = port,
                Address = items[ADDRESS_KEY],
                InterfaceId = items[INTERFACE_KEY]
            };
		    
		    return interfaceItem1;
		}

        /// <summary>
        /// Compares two lists by interface ID. IDs only in the old list get false, IDs only in the
        /// new list get true, and IDs in both stay silent even if address or port changed. For
        /// example, old [A, B] and new [B, C] calls A's listeners with false and C's with true.
        /// </summary>
        private void FireInterfaceChangedEvent(IList<InterfaceItem> oldInterfaces, IList<InterfaceItem> newInterfaces)
        {
            if (oldInterfaces == null)
            {
                oldInterfaces = new List<InterfaceItem>();
            }

            var oldICollection = new Dictionary<string, InterfaceItem>();
            if (oldInterfaces.Count != 0)
            {
                foreach (var olds in oldInterfaces)
                {
                    // A later item with the same ID overwrites an earlier one; only whether the ID
                    // is present matters here.
                    oldICollection[olds.InterfaceId] = olds;
                }
            }

            var newICollection = new Dictionary<string, InterfaceItem>();
            foreach (var news in newInterfaces)
            {
                newICollection[news.InterfaceId] = news;
            }

            // fire invalidates
            var oldDistinct = oldInterfaces.Where(old => !newICollection.ContainsKey(old.InterfaceId));
            // The loop runs over oldInterfaces rather than the dictionary, so an ID that appears
            // twice in the old list fires twice.
            foreach (var old in oldDistinct)
            {
                if (_notifications.ContainsKey(old.InterfaceId))
                {
                    foreach (var interfaceId in _notifications[old.InterfaceId])
                    {
                        interfaceId(old.InterfaceId, old.Address, old.Port, false);
                    }
                }
            }

            // fire valids
            var newDistinct = newInterfaces.Where(newI => !oldICollection.ContainsKey(newI.InterfaceId));
            foreach (var newI in newDistinct)
            {
                if (_notifications.ContainsKey(newI.InterfaceId))
                {
                    foreach (var interfaceId in _notifications[newI.InterfaceId])
                    {
                        interfaceId(newI.InterfaceId, newI.Address, newI.Port, true);
                    }
                }
            }
        }
    }   //end class FoundationDiscoverPolicy
} //end namespace LANLADOR.Foundation.Common
