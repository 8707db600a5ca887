using Foundation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Common
{
    /// <summary>
    /// Typed publish/subscribe bus; registrations are keyed by message type and owner object.
    /// </summary>
    public interface IFoundationMessenger
    {
        void Register<TMessage>(Object obj, Action<TMessage> action);

        void Register<TMessage, TResponse>(object obj, ActionWithResponse<TMessage, TResponse> action);

        /// <summary>
        /// Removes the owner's response handler for this message and response pair.
        /// </summary>
        void Unregister<TMessage, TResponse>(Object obj);

        void Unregister<TMessage>(Object obj);

        void Send<TMessage>(TMessage message);

        /// <summary>
        /// Waits up to timeToWaitMs for a registered responder to answer.
        /// </summary>
        Task<TResponse> Send<TMessage, TResponse>(TMessage message, int timeToWaitMs);

        /// <summary>
        /// Sends the message to one device address rather than to local subscribers.
        /// </summary>
        void Send<TMessage>(string deviceAddress, TMessage message);

        /// <summary>
        /// Number of handlers registered to answer this message type.
        /// </summary>
        int ResponseCount<TMessage>();
    }

    /// <summary>
    /// Exactly one of result or error is expected to carry the outcome.
    /// </summary>
    public delegate void OnJSONRequestCompleteListener(Dictionary<String, String> result, Exception error);

    public delegate void OnErrorCallback(String errorMessage, int errorCode);

    public delegate void OnInitializedListener();

    /// <summary>
    /// The created flag tells whether the interface appeared or went away.
    /// </summary>
    public delegate void OnInterfaceNotificationListener(String id, String address, int port, bool created);

    public interface IFoundationManager
    {
        /// <summary>
        /// Must run before pipes are created; IsInitialized reports completion.
        /// </summary>
        void Initialize(IDataLinkCreator creator);

        bool IsInitialized { get; }

        FoundationPipe CreateClientPipe(String destinationAddress, int destinationPort);

        /// <summary>
        /// Publishes a service under interfaceId on localPort so clients can find it.
        /// </summary>
        FoundationPipe CreateServicePipe(String interfaceId, int localPort, String description = "");

        void AddOnInterfaceNotification(String interfaceId, OnInterfaceNotificationListener callback);

        void RemoveOnInterfaceNotification(String interfaceId, OnInterfaceNotificationListener callback);

        void RemoveAllInterfaceNotifications(String interfaceId);

        void SetOnInitializedCompleteListener(OnInitializedListener callback);

        void SetOnInitializedErrorListener(OnErrorCallback callback);

        void SetOnAddressAddedListener(OnAddressAddedListener callback);

        void SetOnAddressRemovedListener(OnAddressRemovedListener callback);

        /// <summary>
        /// Drops known addresses so the next discovery update rebuilds them.
        /// </summary>
        void ClearDiscoveryInformation();

        void RequestDiscoveryUpdate();
    }
}
