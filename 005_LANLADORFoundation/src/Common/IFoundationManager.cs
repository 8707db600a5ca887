/*
 * Declares the top-level entry point, initialized with a data link creator, that then opens client
 * pipes to a remote address and port or service pipes on a local port under an interface id.
 * Callbacks report initialization success or failure (message plus code), addresses appearing or
 * disappearing, and per-interface notifications; discovery information can be cleared or refreshed
 * on request.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Common
{
    public delegate void OnJSONRequestCompleteListener(Dictionary<String, String> result, Exception error);

    public delegate void OnErrorCallback(String errorMessage, int errorCode);

    public delegate void OnInitializedListener();

    /// <summary>
    /// Each notification carries the interface id, its address and port, and a created flag.
    /// </summary>
    public delegate void OnInterfaceNotificationListener(String id, String address, int port, bool created);

    public interface IFoundationManager
    {
        void Initialize(IDataLinkCreator creator);

        bool IsInitialized { get; }

        FoundationPipe CreateClientPipe(String destinationAddress, int destinationPort);

        /// <summary>
        /// description defaults to an empty string when omitted.
        /// </summary>
        FoundationPipe CreateServicePipe(String interfaceId, int localPort, String description = "");

        void AddOnInterfaceNotification(String interfaceId, OnInterfaceNotificationListener callback);

        void RemoveOnInterfaceNotification(String interfaceId, OnInterfaceNotificationListener callback);

        void RemoveAllInterfaceNotifications(String interfaceId);

        void SetOnInitializedCompleteListener(OnInitializedListener callback);

        void SetOnInitializedErrorListener(OnErrorCallback callback);

        void SetOnAddressAddedListener(OnAddressAddedListener callback);

        void SetOnAddressRemovedListener(OnAddressRemovedListener callback);

        void ClearDiscoveryInformation();

        void RequestDiscoveryUpdate();
    }
}
