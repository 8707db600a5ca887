/*
 * Messenger payload with a flag, fixed at construction, for logging all sync requests.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
	public class SyncLoggingLevelChangedMessage : MessageBase
	{
		public SyncLoggingLevelChangedMessage(bool logAllRequests) : base()
		{
			LogAllRequests = logAllRequests;
		}

		public bool LogAllRequests { get; private set; }
	}
}
