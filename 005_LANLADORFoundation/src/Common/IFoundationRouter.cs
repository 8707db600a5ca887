/*
 * Declares the router that holds data links, reports its own address and opens client or service
 * pipes, plus the routing policy behind it. The policy takes a routing message from a link and
 * returns a list of routing messages, picks the preferred link for an address, builds a routing
 * request, returns messages when a link is removed, and lists known addresses.
 */
using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
    public delegate void OnFoundationEventReceived(String eventId, String sourceAddress, int sourcePort, byte[] data);

    /// <summary>
    /// One delegate serves both directions: registerUnregister chooses between registering and
    /// unregistering the listener for events matching eventRegex on the pipe.
    /// </summary>
    internal delegate void RegisterEvent(String eventRegex, FoundationPipe pipe, FoundationEventListener listener,
        Boolean registerUnregister);

    public interface IFoundationRouter
    {
        String GetAddress();

        void AddDataLink(FoundationDataLink dataLink);

        FoundationPipe CreateClientPipe(String destinationAddress, int destinationPort);

        FoundationPipe CreateServicePipe(int localPort);
    }

    public delegate void OnAddressAddedListener(String address);

    public delegate void OnAddressRemovedListener(String addressRemoved);

	interface IFoundationRoutingPolicy
	{
		IList<RoutingMessage> ProcessRoutingMessage(RoutingMessage routeMessage, FoundationDataLink dataLink);

		FoundationDataLink GetPreferredLinkForAddress(String address);

		RoutingMessage GetRoutingRequestMessage();

		IList<RoutingMessage> RemoveDataLink(FoundationDataLink link);

		IList<String> ListOfAddresses();

        void SetOnAddressAddedListener(OnAddressAddedListener listener);

        void SetOnAddressRemovedListener(OnAddressRemovedListener listener);
	}
}
