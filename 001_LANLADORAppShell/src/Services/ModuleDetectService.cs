/*
 * Turns incoming events into messenger broadcasts. RemoteNotificationEventService wraps a remote
 * notification in a type-specific message for three notification types and then also forwards the
 * original. ModuleDetectService listens on a FoundationPipe for module insert and remove events
 * and republishes them as ModuleInsertedMessage, which carries the decoded model text, or as
 * ModuleRemovedMessage.
 */
using System;
using System.Text;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services
{
	public class RemoteNotificationEventService : IRemoteNotificationEventService
	{
		private readonly IMessenger _messenger;

		public RemoteNotificationEventService(IMessenger messenger)
		{
			_messenger = messenger;
		}

		public void HandleNotification(AppCore.RemoteNotificationMessage message)
		{
			// Any other notification type gets no typed wrapper, but the raw message below is
			// still sent for every type.
			switch (message.NotificationType)
			{
				case AppCore.Enums.RemoteNotificationType.ProjectTool:
					_messenger.Send(new AppCore.RemoteNotificationProjectToolMessage(message));
					break;
				case AppCore.Enums.RemoteNotificationType.OrganizationTool:
					_messenger.Send(new AppCore.RemoteNotificationOrgToolMessage(message));
					break;
				case AppCore.Enums.RemoteNotificationType.Project:
					_messenger.Send(new AppCore.RemoteNotificationProjectMessage(message));
					break;
			}
			_messenger.Send(message);
		}
	}

	public class ModuleDetectService : IModuleDetectService
	{
		private FoundationPipe _pipe;
		private Encoding _encoding;
		private IMessenger _messenger;
		private ILogger _logger;

		private readonly string TAG = "[ModuleDetectService]";
		private readonly string MODULE_INSERTED = "module.inserted";
		private readonly string MODULE_REMOVED = "module.removed";

		public ModuleDetectService(IMessenger messenger, ILogger logger)
		{
			_encoding = Encoding.UTF8;
			_messenger = messenger;
			_logger = logger;
		}

		public void SetPipe(FoundationPipe pipe)
		{
			// Listeners are removed from the old pipe before the new one is stored, and passing
			// null detaches without attaching anything.
			UnBindEvents();
			_pipe = pipe;
			BindEvents();
		}

		/// <summary>
		/// This only affects events decoded after the call, and UTF-8 is used until then.
		/// </summary>
		public void SetEncoding(Encoding encoding)
		{
			_encoding = encoding;
		}

		private void ModuleInserted(string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			// The whole payload is decoded as the model name, so an empty payload yields an empty
			// model.
			string model = _encoding.GetString(data, 0, data.Length);
			_messenger.Send(new ModuleInsertedMessage(model));
			_logger.Information($"{TAG} Module Inserted. Model = {model}");
		}

		private void ModuleRemoved(string eventId, string sourceAddress, int sourcePort, byte[] data)
		{
			_messenger.Send(new ModuleRemovedMessage());
			_logger.Information($"{TAG} Module Removed");
		}

		private void BindEvents()
		{
			if (_pipe != null)
			{
				_pipe.AddFoundationEventListener(MODULE_INSERTED, ModuleInserted);
				_pipe.AddFoundationEventListener(MODULE_REMOVED, ModuleRemoved);
			}
		}

		private void UnBindEvents()
		{
			if (_pipe != null)
			{
				// Listeners are removed by event name only, so these keys must match the ones used
				// in BindEvents.
				_pipe.RemoveFoundationEventListener(MODULE_INSERTED);
				_pipe.RemoveFoundationEventListener(MODULE_REMOVED);
			}
		}
	}

	public class ModuleInsertedMessage
	{
		public String Model { get; private set; }
		public ModuleInsertedMessage(String model) { Model = model; }
	}

	public class ModuleRemovedMessage { }
}
