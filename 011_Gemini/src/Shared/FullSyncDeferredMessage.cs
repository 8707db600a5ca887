/*
 * Messenger payload holding the time a deferred full sync was due. The value is read-only after
 * construction.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
	public class FullSyncDeferredMessage : MessageBase
    {
        public FullSyncDeferredMessage(DateTime timeSyncShouldHaveHappened)
        {
            TimeSyncShouldHaveHappened = timeSyncShouldHaveHappened;
        }

        public DateTime TimeSyncShouldHaveHappened { get; private set; }
    }
}
