using System;
using System.IO;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// The FoundationPipe provides reliable, ordered, bi-directional and source specific message delivery.
	/// </summary>
	public sealed class FoundationPipe
	{
		/// <summary>
		/// WriteData to the default destination rejects lengths of 10000 and above. The
		/// explicit-destination overload does not check this.
		/// </summary>
		private const int MAX_FOUNDATION_PACKET_SIZE = 10000;

		private OnPipeDataReceivedListener _dataCallback;
		private OnPipeErrorReceivedListener _errorCallback;
		private OnPipeClosedListener _callerPipeClosedCallback;
		private OnPipeClosedListener _routerPipeClosedCallback;

		private readonly WriteData _writeData;
		private WriteEvent _writeEvent;
		private RegisterEvent _registerEvent;
		private string _defaultAddress;
		private int _defaultPort;
		private int _localPort;

		/// <summary>
		/// Only the router creates pipes. Client pipes pass the peer as defaults; service pipes get
		/// them from the first data received.
		/// </summary>
		internal FoundationPipe (	WriteData writeData, 
									WriteEvent writeEvent, 
									RegisterEvent registerEvent, 
									OnPipeClosedListener closedCallback,
                                    int localPort,
                                    string defaultAddress = "", 
									int defaultPort = -1)
		{
			if(writeData == null) {
				throw new ArgumentException("writeData");
			}
			if(writeEvent == null) {
				throw new ArgumentException("writeEvent");
			}
			if(registerEvent == null) {
				throw new ArgumentException("registerEvent");
			}

			_writeData = writeData;
			_writeEvent = writeEvent;
			_registerEvent = registerEvent;
			_defaultAddress = defaultAddress;
			_defaultPort = defaultPort;
			_localPort = localPort;

			/* The Pipe pair (Client and Service) create a reliable link between two endpoints. Pairs exist independently of each other, meaning 
			 * that one end can be open while the other is closed. If both PIPEs close the router will get two calls to (_routerPipeClosedCallback)
			 * for each registered pipe.ID */
			_routerPipeClosedCallback = closedCallback;
		}


        public string InterfaceId { get; set; }


       
		/// <summary>
		/// This returns the hardcoded localPort, NOT the actual port. 
        /// This is used to update HelloNeighbor Interfaces when a local service pipe closes.
		/// </summary>
		public int LocalPort {
			get {
				return _localPort;
			}
		}

		public void OnDataReceived(string sourceAddress, int sourcePort, byte[] data) {
			if(_dataCallback != null) {

				// first call to OnDataReceived in a client pipe will store the address of
				// the common DataLink 
				if(_defaultAddress == "") {
					_defaultAddress = sourceAddress;

					if(_defaultPort < 0) {
						_defaultPort = sourcePort;
					}
				}

				try {
					// Listener exceptions are logged and swallowed so one bad listener cannot
					// break the caller delivering the data.
					_dataCallback(sourceAddress, sourcePort, data);
				}
				catch(Exception exception) {
					Logger.GetLogger().Log("[FoundationPipe::OnDataReceived] _dataCallback threw an exception: {0}", exception);
				}
			}
		}

		public void OnErrorReceived(string sourceAddress, int sourcePort, byte[] data) {
			if(_errorCallback != null) {
				try {
					_errorCallback(sourceAddress, sourcePort, data);
				}
				catch(Exception) {
					// error callback is given to the client and likely not an error
				}
			}
		}

		/// <summary>
		/// Sets a callback to invoke when this pipe receives data.
		/// </summary>
		/// <param name="listener">The callback to invoke.</param>
		public void SetOnDataReceived (OnPipeDataReceivedListener listener)
		{
			_dataCallback = listener;
		}

		public void SetOnPipeClosedListener(OnPipeClosedListener listener) {
			_callerPipeClosedCallback = listener;
		}

		/// <summary>
		/// Sets a callback to invoke when this pipe receives an error message.
		/// </summary>
		/// <param name="listener">The callback to invoke when there is an error.</param>
		public void SetOnErrorReceived (OnPipeErrorReceivedListener listener)
		{
			_errorCallback = listener;
		}

		/// <summary>
		/// Adds the listener to the list of listeners for the given event regex.
		/// Use this function for services and clients.Use EventID.ALLEVENTS to match
		/// all possible events regardless of their EventID.
		/// 
		/// For example, the POS services would use EventID.ALLEVENTS to register for all payment message events.
		/// 
		/// A service like a Smart Card Reader will use the mask "smartcard.control.cardpresent.6e.*" to receive all
		/// ISO7813 events from smartcard.control.cardpresent.6e.
		///
		/// A client or service can match all Foundation standard events for a conformant POS by matching "fil.*.*.*.*". 
		/// 
		/// Multiple listeners for the same event should use a single pipe. 
		/// </summary>
		/// <param name="eventRegex">The name of the event to register the listener for.</param>
		/// <param name="listener">The instance of FoundationEventListener to register.</param>
		public void AddFoundationEventListener (string eventRegex, FoundationEventListener listener)
		{
			// The last argument true means register; RemoveFoundationEventListener passes false
			// with no listener.
			_registerEvent(eventRegex, this, listener, true);
		}

		/// <summary>
		/// Removes a listener from the pipe's list of listeners for the given event.
		/// If there is no registered listener for event using the specified listener, nothing 
		/// will happen.
		/// </summary>
		/// <param name="eventRegex">The name of the event to remove the listener from.</param>
		public void RemoveFoundationEventListener (string eventRegex)
		{
			_registerEvent(eventRegex, this, null, false);
		}

		/// <summary>
		/// Closes connection for both client and service PIPEs.
		/// </summary>
		public void Close()
		{
			// The router is notified first so routing state is cleared before the caller's
			// listener runs.
			if(_routerPipeClosedCallback != null) {
				_routerPipeClosedCallback(this);
			}

			if(_callerPipeClosedCallback != null) {
				_callerPipeClosedCallback(this);
			}
		}


		/// <summary>
		/// Writes data to connected Foundation interface identified by the supplied address. Use this message when sending information related to a pre-defined event,
		/// for instance "usb.control.usbconnect".
		/// </summary>
		/// <param name="address">The destination address.</param>
		/// <param name="eventId">The foundation event id.</param>
		/// <param name="data">The data to send.</param>
		public void WriteEvent (string address, string eventId, byte[] data)
		{
			FoundationAddressValidator.ValidAddress(address);
			if(string.IsNullOrWhiteSpace(eventId)) {
				throw new InvalidFoundationEventIDException("Event id can not be null or empty.");
			}
			if(data == null || data.Length == 0) {
				throw new ArgumentException("data");
			}

			_writeEvent(address, eventId, data);
		}

		/// <summary>
		/// A convenience function to write data to the last known destination for this pipe.
		/// If no prior data exchange is known by the pipe this function will throw an exception
		/// because there is not destination for a byte array.
		/// If there is a known EventID use WriteEvent instead because it includes better 
		/// delivery and error handling.
		/// </summary>
		/// <param name="data">The byte array to write.</param>
		public void WriteData(byte[] data)
		{
			// Throws NullReferenceException when data is null, before any destination check.
			WriteData(data, 0, data.Length);
		}

		/// <summary>
		/// A convenience function to write data to the last known destination for this pipe.
		/// If no prior data exchange is known by the pipe this function will throw an exception
		/// because there is not destination for a byte array.
		/// If there is a known EventID use WriteEvent instead because it includes better 
		/// delivery and error handling.
		/// </summary>
		/// <param name="data">The byte array to write.</param>
		/// <param name="offset">The start of the data bytes to write.</param>
		/// <param name="length">The amount of data bytes to write from the offset.</param>
		public void WriteData(byte[] data, int offset, int length)
		{
			if(String.IsNullOrWhiteSpace(_defaultAddress)) {
				throw new InvalidFoundationAddressException("Last address was not specified.");
			}

			if(_defaultPort < 0) {
				throw new InvalidFoundationPortException("Last port was not specified.");
			}

			if(length >= MAX_FOUNDATION_PACKET_SIZE) {
				throw new FoundationMaxSizePacketSizeExceed ("Packet is larger than max size");
			}

			WriteData(data, offset, length, _defaultAddress, _defaultPort);
		}

	
		/// <summary>
		/// Writes data to specified destination. The default destination is unaffected.
		/// </summary>
		/// <param name="data">The byte array to write.</param>
		/// <param name="offset">The start of the data bytes to write.</param>
		/// <param name="length">The amount of data bytes to write from the offset.</param>
		/// <param name="destinationAddress">Destination address.</param>
		/// <param name="port">Destination port</param>
		public void WriteData(byte[] data, int offset, int length, string destinationAddress, int port)
		{
            // Only rejects null or empty arrays; offset and length are passed on unchecked.
            if (data == null || data.Length == 0) {
				throw new InvalidDataException ();
			}


			_writeData(data, offset, length, destinationAddress, port);
		}
	}
}
