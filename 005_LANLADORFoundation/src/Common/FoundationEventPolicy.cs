using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Encapsulates Event message routing policy. This class handles matching event messages to registered pipes.
	/// Clients that expect a response use event messages too. Header messages are completely internal to the Foundation.
	/// </summary>
	internal class FoundationEventPolicy
	{
		/// <summary>
		/// Keeps items per pipe for removal and in a flat list for matching; both must be changed
		/// together under the lock.
		/// </summary>
		private readonly Dictionary<FoundationPipe, List<EventItem>> _registry;
		private readonly List<EventItem> _allItems;
		private readonly object _lockObject;

		internal class EventItem
		{
			public string EventRegex { get; set; }
			public Regex RegexMatcher { get; set; }
			public FoundationEventListener Listener { get; set; }
			public FoundationPipe Pipe { get; set; }
		}

		public FoundationEventPolicy ()
		{
			_registry = new Dictionary<FoundationPipe, List<EventItem>> ();
			_allItems = new List<EventItem>();

			_lockObject = new object ();

		}

		/// <summary>
		/// Registers an event regex to trigger a given callback.
		/// </summary>
		/// <param name="eventRegex">The name of the event to register the listener for.</param>
		/// <param name="pipe">The pipe that the event is tied to.</param>
		/// <param name="listener">The instance of FoundationEventListener to register, may be null when removing the event.</param>
		/// <param name="registerUnregister">If set to <c>true</c> register listen otherwise, unregister/remove.</param>
		public void RegisterEvent(string eventRegex, FoundationPipe pipe, FoundationEventListener listener, bool registerUnregister)
		{
			if(registerUnregister) {
				AddListener(eventRegex, pipe, listener);
			}
			else {
				RemoveListener(eventRegex, pipe);
			}
		}

		public void ProcessIncomingEventMessage(RoutingMessage message)
		{
			List<EventItem> allRelatedItems;
			lock(_lockObject) {
				// Matches are collected under the lock but listeners are called outside it, so a
				// listener may register or remove events without deadlocking.
				allRelatedItems = _allItems.FindAll(obj => obj.RegexMatcher.IsMatch(message.eventid)); 
			}

			if(allRelatedItems == null || allRelatedItems.Count == 0) {
				return;
			}

			foreach(var eventItem in allRelatedItems) {
				Logger.GetLogger().Verbose("Incoming Event: {0}", eventItem.EventRegex);
				// A listener that throws stops delivery to the remaining matches, and the
				// exception reaches the caller.
				eventItem.Listener(message.eventid, message.source.address, message.source.port, message.data);
			}
		}

		private void AddListener(string eventRegex, FoundationPipe pipe, FoundationEventListener listener) 
		{
			lock(_lockObject) {
				var newEvent = new EventItem() { 
					EventRegex = eventRegex, 
					Pipe = pipe, 
					Listener = listener,
					RegexMatcher = new Regex(eventRegex, RegexOptions.IgnoreCase)
				};

				if (_registry.ContainsKey (pipe)) {
					// Registering the same regex again adds a second item, and the listener then
					// fires twice.
					_registry [pipe].Add (newEvent);
				} else {
					_registry.Add (pipe, new List<EventItem> { newEvent });
				}

				_allItems.Add(newEvent);
			}
		}

		private void RemoveListener(string eventRegex, FoundationPipe pipe)
		{
			lock(_lockObject) {
				if (!_registry.ContainsKey (pipe)) {
					return;
				}

				_registry [pipe].RemoveAll (obj => obj.EventRegex == eventRegex);
				// Removes the regex from the flat list for this pipe only, so other pipes keep
				// receiving that event.
				_allItems.RemoveAll(obj => obj.EventRegex == eventRegex && Equals(obj.Pipe, pipe));
			}
		}
	}
}
