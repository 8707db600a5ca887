using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Converter;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.Foundation.Common {

	public class AlreadyRegisteredException : Exception
	{
		public AlreadyRegisteredException()
		{
			// Does nothing here, this is just for easier identification.
		}
	}

	public delegate TResponse ActionWithResponse<TMessage, TResponse>(TMessage message);

	public class FoundationMessenger : IFoundationMessenger
	{
		private const string TAG = "FM";
		public const string RESPONSE_TAG = "RESPONSE";
		private const string ALL_DEVICES = "*";

		private FoundationPipe _pipe;
		private readonly IConverterService _convert;
		private readonly Dictionary<Type, List<object>> _registered; 
		private readonly Dictionary<string, Type> _pipeEvents;

		public FoundationMessenger(FoundationPipe pipe, IConverterService convert)
		{
			_pipe = pipe;
			_convert = convert;
			_registered = new Dictionary<Type, List<object>>();
			_pipeEvents = new Dictionary<string, Type>();
		}

		public void Register<TMessage>(object obj, Action<TMessage> action)
		{
			// We have to set up the event to receive here.
			List<object> registered = null; 
			if (_registered.ContainsKey(typeof (TMessage)))
			{
				// We already have a entry for this event, set the registered to the value in the list.
				registered = _registered[typeof (TMessage)];

				// Check to see if it's already there.
				foreach (MessengerNode<TMessage> node in registered)
				{
					if (node.Obj == obj)
					{
						throw new AlreadyRegisteredException();
					}
				}
			}
			else
			{
				registered = new List<object>();
				_registered.Add(typeof(TMessage), registered);
			}

			// The event tag is "FM" plus the type's full name, so both ends must use the same type
			// name for messages to match.
			string tag = TAG + typeof (TMessage);
			
			// Create the node to register.
			registered.Add(new MessengerNode<TMessage>()
			{
				Action = action,
				Id = tag,
				Obj = obj
			});

			// Only one pipe listener is added per tag; every registered node for that type is
			// reached through OnEventReceived.
			if (!_pipeEvents.ContainsKey(tag))
			{
				_pipe.AddFoundationEventListener(tag, OnEventReceived);
				_pipeEvents.Add(tag, typeof(TMessage));
			}
		}

		public void Register<TMessage, TResponse>(object obj, ActionWithResponse<TMessage, TResponse> action)
		{
			// The reply is broadcast to every device tagged with "RESPONSE" plus the reply type's
			// name, so all waiting senders of that type receive it.
			Action<TMessage> callbackNode = message =>
			{
				TResponse response = action(message);

				// Let's fire off the response back to the device.
				string returnTag = RESPONSE_TAG + typeof (TResponse);

				// This is when we actually send the response back to the device. The device can add
				// a listener to the event with the tag of RESPONSE + ResponseType on the Events pipe.
				Send<TResponse>(returnTag, ALL_DEVICES, response);
			};

			Register<TMessage>(obj, callbackNode);
		}

		public void Unregister<TMessage>(object obj)
		{
			// Remove this node from the list and unregister the event and delete the key if it was the last node in the list.
			List<object> registered = null;
			if (_registered.ContainsKey(typeof(TMessage)))
			{
				registered = _registered[typeof(TMessage)];
			}
			else
			{
				return;
			}

			MessengerNode<TMessage> node = null;

			foreach (MessengerNode<TMessage> n in registered)
			{
				if (n.Obj == obj)
				{
					node = n;
					break;
				}
			}

			if (node != null)
			{
				registered.Remove(node);
			}

			// When obj was never registered but the list is empty, node is null here.
			if (registered.Count == 0)
			{
				// Dropping the last node removes the pipe listener and both map entries, so a
				// later Register adds them again.
				_pipe.RemoveFoundationEventListener(node.Id);

				// This is a pipe we want to listen to, so let's unregister.
				_pipeEvents.Remove(node.Id);
                _registered.Remove(typeof(TMessage));
			}
		}

		public void Unregister<TMessage, TResponse>(object obj)
		{
			this.Unregister<TMessage>(obj);
		}

		public void Send<TMessage>(TMessage message)
		{
			// Always send these messages to the all tag.
			this.Send<TMessage>(ALL_DEVICES, message);
		}

		public void Send<TMessage>(string deviceAddress, TMessage message)
		{
			// The pipe we send will be one with a tag unique to both sides
			// of the pipe. Since this is an event send, we'll just send it
			// with the message type.
			string sendTag = TAG + typeof (TMessage);

			this.Send(sendTag, deviceAddress, message);
		}

		private void Send<TMessage>(string tag, string deviceAddress, TMessage message)
		{
			byte[] data = _convert.ToBytes(message);
			_pipe.WriteEvent(deviceAddress, tag, data);
		}

		/// <summary>
		/// If the wait times out, default(TResponse) is returned. The listener is keyed only by
		/// reply type, so concurrent calls for the same type replace each other's listener.
		/// </summary>
		public Task<TResponse> Send<TMessage, TResponse>(TMessage message, int timeToWaitMs)
		{

			// We need to set up the event listener for the message before we send.
			return Task.Run(() =>
			{
				var slim = new ManualResetEventSlim();

				// Get the tag.
				string returnTag = RESPONSE_TAG + typeof (TResponse);

				// Set up the return value.
				TResponse response = default(TResponse);

				// Create the event listener.
				var listener = new FoundationEventListener((eventId, sourceAddress, sourcePort, data) =>
				{
					// Convert.
					response = _convert.FromBytes<TResponse>(data);

					// Set the slim.
					slim.Set();
				});

				// Add the event to the Event Pipe.
				_pipe.AddFoundationEventListener(returnTag, listener);


				// Now send.
				Send(message);


				// Now we can wait, if it takes longer to return the task will timeout and
				// simply return.
				slim.Wait(timeToWaitMs);

				// Remove the event listener from the pipe.
				_pipe.RemoveFoundationEventListener(returnTag);

				return response;
			});
		}

		public int ResponseCount<TMessage>()
		{
			throw new NotSupportedException(string.Format("Could not get response type for {0}. Response type is not supported.", typeof(TMessage)));
		}

		// This is where the registered event is fired.
		private void OnEventReceived(string id, string source, int port, byte[] data)
		{
			// Events arrive on the pipe's tag; the type comes from _pipeEvents, then every handler
			// registered for that type runs in turn.
			if (!_pipeEvents.ContainsKey(id))
			{
				// Something really bad happenned, we might have received an event on the pipe, but
				// can't find the map. Skip this and return.
				return;
			}
				
			// Get the type of the event that generated this action.
			Type eventType = _pipeEvents[id];

			// Get from the registered lists, all the devices we have send.
			if (!_registered.ContainsKey(eventType))
			{
				// Received a message that we don't have a callback for, skip it.
				return;
			}

			// Since we are here, process the events.
			foreach (object node in new List<object>(_registered[eventType]))
			{
				(node as IMessagerNode).ExecuteAction(_convert, data);
			}
		}
	}

    /// <summary>
    /// Obj is the owner used to spot duplicate registrations and to unregister; it is compared by
    /// reference.
    /// </summary>
    class MessengerNode<TMessage> : IMessagerNode
	{
		public Action<TMessage> Action { get; set; }

		public string Id { get; set; }

		public object Obj { get; set; }

		public void ExecuteAction(IConverterService converter, byte[] data)
		{
			var msg = converter.FromBytes<TMessage>(data);
			Action(msg);
		}
	}
}
