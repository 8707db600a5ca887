using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Olts
{
	/// <summary>
	/// An implementation of IGeminiProtocol that queues sending of up new requests until current requests are completed
	/// </summary>
	public class QueuedGeminiProtocol : IGeminiProtocol
	{

		#region Singleton
		public static QueuedGeminiProtocol GetSingleton()
		{
			return _singleton.Value;
		}

		private static readonly Lazy<QueuedGeminiProtocol> _singleton =
				new Lazy<QueuedGeminiProtocol>(ValueFactory);

		private static QueuedGeminiProtocol ValueFactory()
		{
			return new QueuedGeminiProtocol();
		}
		private QueuedGeminiProtocol()
		{
			_queue = new Queue<QueueProtocolItem>();
		}
		#endregion

		private const int INFINITE_TIMEOUT = -1;

		private object _lock = new object();

		private IGeminiProtocol _nextLayer;

		private Queue<QueueProtocolItem> _queue;

		private QueueProtocolItem _currentRequest;

		public void SetNextLayer(IGeminiProtocol nextLayer)
		{
			_nextLayer = nextLayer;
		}

		public void SetOnGeminiEventListener(OnGeminiEventListener listener)
		{
			_nextLayer.SetOnGeminiEventListener(listener);
		}

		/// <summary>
		/// Sends the request.
		/// </summary>
		/// <param name="request">Received request.</param>
		/// <param name="listener">Callback invoked when the protocol receives a matching response.</param>
		public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener)
		{
			SendRequest(request, listener, INFINITE_TIMEOUT);
		}

		/// <summary>
		/// Sends the request.
		/// </summary>
		/// <param name="request">Request.</param>
		/// <param name="listener">Callback invoked when the protocol receives a matching response or encounters an error.</param>
		/// <param name="timeout">Sets how long the protocol will wait for a response before cancelling the request. -1 is infinite.</param>
		/// <param name="retries">Sets how many times the protocol should try to resend a request when a request times out.</param>
		public void SendRequest(GeminiRequest request, OnGeminiRequestCompleteListener listener, int timeout, int retries = 1)
		{
			lock (_lock) {
				_queue.Enqueue(new QueueProtocolItem(request, listener, timeout, retries));
			}

			SendNext();
		}

		public void SetPipe (LANLADOR.Foundation.Common.FoundationPipe pipe)
		{
			_nextLayer.SetPipe(pipe);
		}

		private void SendNext()
		{
			lock (_lock) {

				if (_currentRequest != null) {
					return;
				}

				if (_queue.Count == 0) {
					return;
				}

				// Only one request is in flight at a time; the next is dequeued only after the
				// current one's response clears _currentRequest.
				_currentRequest = _queue.Dequeue();
			}

			// Sent outside the lock so a lower layer that answers synchronously can re-enter
			// OnGeminiResponseReceived without blocking. Retries are fixed at 1 here, so the
			// retries value stored in the item is not passed on.
			_nextLayer.SendRequest(_currentRequest.Request, OnGeminiResponseReceived, _currentRequest.Timeout, retries: 1);
		}

		private void OnGeminiResponseReceived (GeminiResponse response, Exception exception) {
			QueueProtocolItem itemToCall;

			lock (_lock) {
				itemToCall = _currentRequest;

				// Cleared before the listener runs so a listener that queues a new request can
				// have it sent right away instead of it waiting behind the finished one.
				_currentRequest = null;
			}

			itemToCall.Listener(response, exception);

			// Drains the queue: each completion starts the next pending request.
			SendNext();
		}

		public List<QueueProtocolItem> PendingItemsInProtocol () {
			var retVal = new List<QueueProtocolItem>();

			// Read without taking _lock, so the list is a best-effort snapshot while requests are
			// being sent.
			if (_currentRequest != null) {
				retVal.Add(_currentRequest);
			}

			retVal.AddRange(_queue.ToList());

			return retVal;
		}
	}

}
