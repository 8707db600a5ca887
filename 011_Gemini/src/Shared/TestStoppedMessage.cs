using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    /// <summary>
    /// Message to trigger test stop for auto test sequence.
    /// </summary>
    public class TestStoppedMessage : MessageBase
    {
    }
}
