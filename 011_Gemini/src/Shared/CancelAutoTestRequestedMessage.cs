/*
 * Argument-free messenger payload whose Connected flag can be set only inside this class.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class CancelAutoTestRequestedMessage : MessageBase
    {
        public CancelAutoTestRequestedMessage()
        {
        }

        public bool Connected { get; private set; }
    }
}
