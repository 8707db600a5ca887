using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANLADOR.Foundation.Common
{
	/*
	 * Message scheme:
	 * A router message is a json packet with from and to set to the target address (including port). The data value
	 * will need to be derived in the policy. For our SPR it has a dictionary of key -> value for its data:
	 * 
	 * To transfer a router packet to another address we need to follow these steps:
	 * 1) Create a data link and get an address.
	 * 2) Create the policy.
	 * 3) Generate a JSON message of:
	 *    {
	 *       'type': _routerMessageType
	 *       'to': '*'
	 *       'from': <linkAddress><Port>
	 *       'data': JSONDictionary
	 *    }
	 * 4) Send the message to the other device.
	 * 
	 * Now any device can receive a router message packet. When another device receives a message
	 * from 'to': '*', it will try to process the data using the SPR algorithm. If it receives a packet that is of type
	 * 'connect' we simply add it as a direct node, recaluclate the data and send info back. If we receive a link packet,
	 * we add the information into the adjancy list, then we recaluclate the data and send information back.
	 * 
	 * Finally if the packet is compleely processed by the device there may be nothing to send. That means the policy will not
	 * return anything. 
	 * 
	 * The data key contains the key -> value pair sent by the shortest path policy. All keywords are lowercase.
	 */
	class ShortestPathRoutingPolicy : IFoundationRoutingPolicy
	{
		public const string ADDRESSALL = "*";
		public const string COMMAND = "command";
		public const string LINK = "link";
		public const string CONNECT = "connect";

		private readonly string _address;
		private object _lockObject;
		private Dictionary<string, FoundationDataLink> _directTable;
		private Dictionary<string, string> _nextHop;
		private NetworkTopology _topology;

		private OnAddressAddedListener _addressAddedListener;
		private OnAddressRemovedListener _addressRemovedListener;

		public ShortestPathRoutingPolicy(string routerAddress)
		{
			_address = routerAddress;
			
			_directTable = new Dictionary<string, FoundationDataLink>();
			_nextHop = new Dictionary<string, string>();
			_lockObject = new object();
			_topology = new NetworkTopology(routerAddress);
		}

		public void SetOnAddressAddedListener(OnAddressAddedListener listener)
		{
			_addressAddedListener = listener;
		}

		public void SetOnAddressRemovedListener(OnAddressRemovedListener listener)
		{
			_addressRemovedListener = listener;
		}
		
		public IList<RoutingMessage> ProcessRoutingMessage(RoutingMessage routeMessage, FoundationDataLink dataLink)
		{
			IList<string> originalAddressList;
			IList<RoutingMessage> ret;
			IList<string> newAddressList = null;

			lock (_lockObject)
			{
				// Snapshot taken before processing so the added and removed addresses can be
				// worked out afterwards.
				originalAddressList = _topology.GetCopyOfAddressList();

				try
				{
					// Any parse failure or missing key below lands in the catch, so a malformed
					// packet yields null and no address events.
					Dictionary<string, string> message = JSONFormatter.FromBytes(routeMessage.data);

					if (!message.ContainsKey(COMMAND))
					{
						// Could not understand the command.
						ret = null;
					}
					else if (message[COMMAND] == CONNECT)
					{
						// We received a connect command
						ret = ProcessConnectMessage(message, dataLink);
					}
					else if (message[COMMAND] == LINK)
					{
						// We received a command.
						ret = ProcessLinkMessage(message);
					}
					else
					{
						// Unknown command detected.
						ret = null;
					}
	
					// Stays null if an exception is thrown, but that path returns early, so
					// listeners never see a null new list here.
					newAddressList = _topology.GetCopyOfAddressList();
				}
				catch (Exception e)
				{
					// This is basically a nam check just in case data comes in thats bad.
					Logger.GetLogger().Log("[ShortestPathRoutingPolicy::ProcessRoutingMessage] Exception: {0}", e.Message);
					ret = null;
					return ret;
				}
			}

			// We may receive an exception if someone throws an exception in a callback, don't bother
			// propagating the exception up in that case. It'll help us stay up in the event of a misbehaving app.
			try
			{
				FireAddressChangedEvent(originalAddressList, newAddressList);
			}
			catch (Exception e)
			{
				Logger.GetLogger().Log("Exception: {0}", e);
			}

			return ret;
		}

		public FoundationDataLink GetPreferredLinkForAddress(string address)
		{
			try
			{
				lock (_lockObject)
				{
					return _directTable.ContainsKey(address)
						? _directTable[address]
						: _directTable[_nextHop[address]];
				}
			}
			catch (KeyNotFoundException e)
			{
				// We could not find a data link leading to that address. So let's throw an exception.
				throw new DeviceNotFoundException("Device address not found", e);
			}
		}

		/// <summary>
		/// Broadcast connect request carrying only this router's address; receivers answer through
		/// ProcessConnectMessage.
		/// </summary>
		public RoutingMessage GetRoutingRequestMessage()
		{
			Dictionary<string, string> message = new Dictionary<string, string>();
			message.Add(COMMAND, CONNECT);
			message.Add(CONNECT, _address);

			return new RoutingMessage()
			{
				type = RoutingMessage.MessageType.Router,
				destination = new RoutingMessage.Address()
				{
				   address = ADDRESSALL,
				   port = 0
				},
				source = new RoutingMessage.Address()
				{
					address = _address,
					port = 0
				},
				data = JSONFormatter.ToBytes(message)
			};
		}

		public IList<RoutingMessage> RemoveDataLink(FoundationDataLink link)
		{
			lock (_lockObject)
			{
				// Before we remove the link, let's make a copy of it so we can compare the difference.
				IList<string> originalAddresses = _topology.GetCopyOfAddressList();

				string addressToRemove = null;

				// Matches by reference, so an equal but distinct link object is not found; if the
				// same link is registered under several addresses, the last one enumerated wins.
				foreach (KeyValuePair<string, FoundationDataLink> t in _directTable)
				{
					if (ReferenceEquals(t.Value, link))
					{
						addressToRemove = t.Key;
					}
				}

				if (addressToRemove == null)
				{
					Logger.GetLogger().Log("Unknown link detected. Can not remove data link that does not exists in the policy.");
					// An empty list rather than null, so callers can iterate without checking.
					return new List<RoutingMessage>();
				}

				_directTable.Remove(addressToRemove);

				_topology.ClearNode(addressToRemove);
				// The next-hop table is rebuilt from scratch after every topology change.
				_nextHop = _topology.GenerateNextHopTable();

				IList<string> newAddresses = _topology.GetCopyOfAddressList();

				FireAddressChangedEvent(originalAddresses, newAddresses);

				// [NOTE]: For now this will tell all devices about a link being removed.
				return GenerateDirectLinkMessages(_topology.GetCopyOfAddressList());
			}
		}

		/// <summary>
		/// Taken under the policy's lock: a link message clears its node before adding its paths
		/// back, and a list read in between would leave that node out.
		/// </summary>
		public IList<string> ListOfAddresses()
		{
			lock (_lockObject)
			{
				return _topology.GetCopyOfAddressList();
			}
		}

		/// <summary>
		/// Null lists are treated as empty for lookups; oldAddresses is still enumerated directly
		/// when a removed listener is set.
		/// </summary>
		private void FireAddressChangedEvent(IList<string> oldAddresses, IList<string> newAddresses)
		{
			var oldDictionary = new Dictionary<string, string>();

			if (oldAddresses != null)
			{
				foreach (string a in oldAddresses)
				{
					// Add throws on a duplicate address, so each list must hold unique entries.
					oldDictionary.Add(a, a);
				}

			}

			var newDictionary = new Dictionary<string, string>();

			if (newAddresses != null)
			{
				foreach (string a in newAddresses)
				{
					newDictionary.Add(a, a);
				}
			}

			// Based on the old and new address lists, we can see if any devices are no longer in
			// the new table.
			if (_addressRemovedListener != null)
			{
				if (_addressRemovedListener != null)
				{
					foreach (string address in oldAddresses)
					{
						if (newDictionary.ContainsKey(address)) continue;

						_addressRemovedListener(address);
					}
				}
			}

			// Based on the old and new address lists, we can see if any device are new in the list.
			if (newAddresses != null)
			{
				if (_addressAddedListener != null)
				{
					foreach (string address in newAddresses)
					{
						if (oldDictionary.ContainsKey(address)) continue;

						_addressAddedListener(address);
					}
				}
			}
		}

		/// <summary>
		/// Link message layout: "node" is the sender, "count" is N, and keys "0" to "N-1" each hold
		/// a "from&gt;to" linkage. A missing key or non-numeric count throws.
		/// </summary>
		private IList<RoutingMessage> ProcessLinkMessage(IDictionary<string, string> message)
		{
			IList<string> originalAddresses = _topology.GetCopyOfAddressList();

			int count = Int32.Parse(message["count"]);
			string nodeAddress = message["node"];

			// This router's own links follow its direct table as links come and go. Its own link
			// message is written on the thread pool and may arrive after a newer link was added,
			// and clearing its node then would drop that link.
			if (nodeAddress == _address)
			{
				return null;
			}

			// The easiest way here is first to clear all paths in the adjacency lists, then navigate the
			// linkages sent down by the data link message. 
			_topology.ClearNode(nodeAddress);

			for (int i = 0; i < count; ++i)
			{
				string linkage = message[i.ToString()];
				_topology.AddPath(linkage);
			}

			_nextHop = _topology.GenerateNextHopTable();

			// Get the new addresses and find all the missing addresses that don't exist
			// from the original address list.
			IList<string> newAddresses = _topology.GetCopyOfAddressList();

			IList<string> differenceAddresses = SetDifference(originalAddresses, newAddresses);

			_topology.LogAllNodes();
			_topology.LogAdjacencyList();
			_topology.LogNextHopTable();

			// Only addresses newly learned from this message are told about our links; if nothing
			// is new, null is returned so the exchange stops instead of echoing forever.
			if (differenceAddresses == null || differenceAddresses.Count <= 0)
			{
				return null;
			}

			return GenerateDirectLinkMessages(differenceAddresses);
		}

		private IList<RoutingMessage> ProcessConnectMessage(IDictionary<string, string> message,
			FoundationDataLink dataLink)
		{
			string incomingAddress = message[CONNECT];

			// A reconnecting address just replaces its data link; the topology edge is added only
			// the first time.
			if (_directTable.ContainsKey(incomingAddress))
			{
				_directTable[incomingAddress] = dataLink;
			}
			else
			{
				_directTable.Add(incomingAddress, dataLink);

				string newLinkage = String.Format("{0}>{1}", _address, incomingAddress);
				_topology.AddPath(newLinkage);
			}

			_topology.LogAllNodes();
			_topology.LogAdjacencyList();
			_topology.LogNextHopTable();

			return GenerateDirectLinkMessages(_topology.GetCopyOfAddressList());
		}

		/// <summary>
		/// Every message carries the same list, e.g. with neighbours B and C from A: node=A,
		/// count=2, "0"="A&gt;B", "1"="A&gt;C".
		/// </summary>
		private IList<RoutingMessage> GenerateDirectLinkMessages(IList<string> addresses)
		{
			var links = new List<string>();

			// First, lets create a list of linkages.
			foreach (var linkage in _directTable.Keys)
			{
				links.Add(String.Format("{0}>{1}", _address, linkage));
			}

			var routerMessages = new List<RoutingMessage>();

			// Next, lets create a list of router messaages for all the addresses.
			foreach (string address in addresses)
			{
				routerMessages.Add(CreateLinksMessage(address, links));
			}

			return routerMessages;
		}

		private RoutingMessage CreateLinksMessage(string address, IList<string> links)
		{
			var data = new Dictionary<string, string>();

			data.Add(COMMAND, LINK);
			data.Add("node", _address);
			data.Add("count", links.Count.ToString());

			for (int i = 0; i < links.Count; ++i)
			{
				data.Add(i.ToString(), links[i]);
			}

			return new RoutingMessage()
			{
				type = RoutingMessage.MessageType.Router,
				destination = new RoutingMessage.Address()
				{
					address = address,
					port = 0
				},
				source = new RoutingMessage.Address()
				{
					address = _address,
					port = 0
				},
				data = JSONFormatter.ToBytes(data)
			};
		}

		/// <summary>
		/// Returns the entries of b that are not in a. Duplicates in a throw from Add.
		/// </summary>
		private static IList<string> SetDifference(IList<string> a, IList<string> b)
		{
			var dictionaryA = new Dictionary<string, string>();

			foreach (string i in a)
			{
				dictionaryA.Add(i, i);
			}

			var ret = new List<string>();

			foreach (string i in b)
			{
				if (dictionaryA.ContainsKey(i)) continue;
				ret.Add(i);
			}

			return ret;
		}
	}
}
