using System;

namespace Gemini.Shared
{
    /// <summary>
    /// Marshal service for platforms that prefer to abstract away the thread
    /// across which a marshal must occur.
    /// </summary>
    public interface IMarshalService
    {
        /// <summary>
        /// Sets the thread marshaller.
        /// </summary>
        /// <param name="marshal">The implementation object.</param>
        void SetThreadMarshal(object marshal);

        /// <summary>
        /// Runs the on UI thread.
        /// </summary>
        /// <param name="action">The action to run on the UI thread.</param>
        void RunOnUiThread(Action action);

        /// <summary>
        /// Gets a value indicating whether if the MarshalService is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the MarshalService is active, otherwise, <c>false</c>.
        /// </value>
        bool Active { get; }
    }
}
