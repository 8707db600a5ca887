using System;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Handler for an incoming events.
	/// </summary>
	/// <param name="eventId">The event id of the incoming event message.</param>
	/// <param name="sourceAddress">The event source address.</param>
	/// <param name="sourcePort">The poer number associated with the event.</param>
	/// <param name="data">The event data payload.</param>
	public delegate void FoundationEventListener(string eventId, string sourceAddress, int sourcePort, byte[] data);

	/// <summary>
	/// Contract between the pipe listener and the event listener. If no service has been registered
	/// with the pipe, the pipe will fail for registration. To register a pipe, you must use the
	/// messenger class included in this library. The messenger simply allows us to send message
	/// easier.
	/// </summary>
	public interface IMessagerNode
	{	
		/// <summary>
		/// Decodes data into the node's own message type before invoking its action.
		/// </summary>
		void ExecuteAction(LANLADOR.Foundation.Converter.IConverterService converter, byte[] data);
	}	

    /// <summary>
    /// Events are like Inter-Process Communication (IPC) messages that software components can send
    /// to each other to communicate for example, with local or remote foundation manager.
    /// </summary>
    public interface IFoundationMessenger
    {
		/// <summary>
		/// Register a handler for receiving event messages.
		/// </summary>
		/// <typeparam name="TMessage">Represents the type of message being sent/recieved.</typeparam>
		/// <param name="obj">The object that owns the registration.</param>
		/// <param name="callback">The callback function representing the Action type with TMessage as the parameter.</param>
		void Register<TMessage>(object obj, System.Action<TMessage> callback);

		void Register<TMessage, TResponse>(object obj, ActionWithResponse<TMessage, TResponse> action);

		/// <summary>
		/// Unregister a handler for the service.
		/// </summary>
		/// <typeparam name="TMessage">Represents the type of message being sent/recieved.</typeparam>
		/// <param name="obj">The object that owns the registration.</param>
		void Unregister<TMessage>(object obj);

		void Unregister<TMessage, TResponse>(object obj);

		/// <summary>
		/// Send an event to all connected devices to this device.
		/// </summary>
		/// <typeparam name="TMessage">Represents the type of message being sent/recieved.</typeparam>
		/// <param name="message">The message to send with the event.</param>
		void Send<TMessage>(TMessage message);

		/// <summary>
		/// Send an event to a specific device address.
		/// </summary>
		/// <typeparam name="TMessage">Represents the type of message being sent/recieved.</typeparam>
		/// <param name="deviceAddress">The address of the device you want to send the event to.</param>
		/// <param name="message">The message to send with the event.</param>
		void Send<TMessage>(string deviceAddress, TMessage message);

		/// <summary>
		/// Waits up to timeToWaitMs for a reply and yields default(TResponse) if none comes.
		/// </summary>
		System.Threading.Tasks.Task<TResponse> Send<TMessage, TResponse>(TMessage message, int timeToWaitMs);

		int ResponseCount<TMessage>();
	}
}
