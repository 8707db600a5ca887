/*
 * Defines a creator that builds data links on request or through a watcher, reporting a created
 * FoundationDataLink or the Exception that stopped creation through registered listeners.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    public delegate void OnDataLinkCreatedListener(FoundationDataLink link);

    public delegate void OnDataLinkCreationFailedListener(Exception error);

    public interface IDataLinkCreator
    {
        /// <summary>
        /// Arguments are untyped, so their meaning and count depend on the implementation.
        /// </summary>
        void CreateDataLink(params Object[] args);

        void StartDataLinkWatcher(params Object[] args);

        void StopDataLinkWatcher();

        void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback);

        void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback);
    }
}
