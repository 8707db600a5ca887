using System;
using System.Collections.Generic;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// This is a reliability layer on top of existing <see cref="FoundationPipe"/> to guarantee message correlation.
	/// In a traditional remote method call the ID and INPUT together form the correlation as well.
	/// For the purposes of this protocol, the method ID is removed from all 
	/// messages.
	/// 
	/// This protocol is therefore a level above traditional RMI implementations as hybrid between Remote Invokation Calls (RPC) and pub-sub
	/// Fire and forget.
	/// 
	/// If for some reason the peer does not respond in a timely manner, the application is responsible
	/// for replaying the JSON RPC.
	/// 
	/// This protocol uses a mandatory "id" field and both the caller and responder of requests must ensure that they send back
	/// a response to every request sent. 
	/// 
	/// The JSON message fomrat follows the JSON RPC v1.0 specification.
	/// 
	/// For more information: http://www.jsonrpc.org/specification_v1
	/// </summary>
	public class JSONProtocol
	{
		/// <summary>
		/// Guards only the check-and-set in WriteMessage; the receive handlers clear the callback
		/// without taking it.
		/// </summary>
		private readonly object locker = new object ();


		private readonly FoundationPipe _pipe;
		private OnJSONRequestCompleteListener _currentCallback;
		private DateTime _lastSent;

		public JSONProtocol (FoundationPipe pipe)
		{
			if(pipe == null) {
				throw new ArgumentNullException("pipe");
			}

			_pipe = pipe;

			// Replaces any data listener already on the pipe; one protocol instance owns the
			// pipe's callbacks.
			_pipe.SetOnDataReceived ((string sourceAddress, int sourcePort, byte[] bytes) => {
				if(_currentCallback != null) {
					// The callback is cleared before it is called, so the completion handler can
					// send the next request from inside it.
					var cb = _currentCallback;
					_currentCallback = null;
					// Resets to DateTime.MinValue, the same value as before the first send.
					_lastSent = new DateTime();

					// A reply that arrives with no request pending is dropped. A reply that is not
					// valid JSON throws here, and the pipe logs it, leaving the request already
					// cleared.
					cb(JSONFormatter.FromBytes(bytes), null /* no error */);
				}
			});

			_pipe.SetOnErrorReceived ((string sourceAddress, int sourcePort, byte[] data) => {
				if(_currentCallback != null) {
					var cb = _currentCallback;
					_currentCallback = null;
					_lastSent = new DateTime();

					cb(null, FoundationErrorUtility.ExceptionFromErrorData(data));
				}
			});
		}

		/// <summary>
		/// Gets when the last message was sent. If no message has been sent returns DateTime minimum.
		/// </summary>
		/// <value>The last sent.</value>
		public DateTime LastSent {
			get {
				return _lastSent;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an outstanding request is in progress.
		/// </summary>
		/// <value><c>true</c> if in progress; otherwise, <c>false</c>.</value>
		public bool InProgress {
			get {
				return _currentCallback != null;
			}
		}

		/// <summary>
		/// Clears all the outstanding requests. Send will not report ArgumentExceptions after
		/// calling this function.
		/// </summary>
		public void ClearRequests()
		{
			_currentCallback = null;
			_lastSent = new DateTime();
		}

		/// <summary>
		/// Writes a message to the device. For a single <see cref="JSONProtocol"/> only one message at a time can be up and not in error.
		/// Subsequent calls to Send before the <see cref="OnJSONRequestComplete"/> callback is fired will pass an <see cref="ArgumentException"/> to their callback.
		/// If there is a need for concurrent messages, create additional Protocol instances to hold the state of the outstanding requests.
		/// </summary>
		/// <param name="message">The message to Send. No message validation is performed and the caller must ensure valid JSON messages.</param>
		/// <param name="doneCallback">The callback to be fired when the message either returns with an error or a response.</param>
		public void WriteMessage (Dictionary<string, string> message, OnJSONRequestCompleteListener doneCallback)
		{
			lock (locker) {
				if(_currentCallback != null) {
					// A busy protocol rejects the request through its callback and does not throw;
					// the pending request is left untouched.
					doneCallback(null, new ArgumentException ());
					return;
				}

				_currentCallback = doneCallback;
			}

			_lastSent = DateTime.Now;

			// Sends to the pipe's default destination, so a service pipe must have received data
			// first or this throws.
			try {
				_pipe.WriteData (JSONFormatter.ToBytes (message));
			} catch {
				_currentCallback = null;
				_lastSent = new DateTime();
				throw;
			}
		}
	}
}
