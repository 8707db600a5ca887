/*
 * Stands in for a data link creator when none is supplied: FoundationInitialization falls back to
 * it. Creating links or starting and stopping the watcher throws NotSupportedException, and
 * listener registrations are accepted and ignored.
 */
using System;
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Common
{
	public class DefaultDataLinkCreator : IDataLinkCreator
	{
		public void CreateDataLink(params object[] args)
		{
			throw new NotSupportedException();
		}

		public void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback)
		{
		}

		public void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback)
		{
		}

		public void StartDataLinkWatcher(params object[] args)
		{
			// A data link creator should always be specified.
			throw new NotSupportedException();
		}

		public void StopDataLinkWatcher()
		{
			throw new NotSupportedException();
		}
	}
}
