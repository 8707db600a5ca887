using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    /// <summary>
    /// Message to trigger test start for auto test sequence.
    /// </summary>
    public class TestStartedMessage : MessageBase
    {
    }
}
