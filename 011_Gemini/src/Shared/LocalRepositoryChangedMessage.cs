/*
 * Messenger payload announcing a local repository change. It carries a TriggerCopyToMiteto flag
 * and the object that changed.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class LocalRepositoryChangedMessage : MessageBase
    {
        // What database changed, so that handlers can act appropriately.
        public bool TriggerCopyToMiteto { get; private set; }
        public object DataThatChanged { get; private set; }

        /// <summary>
        /// Each default matches the values set by the parameterless constructor below.
        /// </summary>
        public LocalRepositoryChangedMessage(bool triggerCopyToMiteto = true, object dataThatChanged = null)
        {
            TriggerCopyToMiteto = triggerCopyToMiteto;
            DataThatChanged = dataThatChanged;
        }

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-argument constructor,
        /// with the same result: flag true, data null.
        /// </summary>
        public LocalRepositoryChangedMessage()
        {
            TriggerCopyToMiteto = true;
            DataThatChanged = null;
        }
    }
}
