/*
 * Messenger payload reporting whether organization selection succeeded. The flag is read-only
 * after construction.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class OrganizationSelectCompletedMessage : MessageBase
    {
        public OrganizationSelectCompletedMessage(bool successful)
        {
            Successful = successful;
        }

        public bool Successful
        {
            get;
            private set;
        }
    }
}
