/*
 * Holds the two string keys that name the Gemini link-status-changed and message-received events.
 */
namespace Gemini.Olts
{
    public static class GeminiProtocolEvents
    {
        public const string LINK_STATUS_CHANGED = "gemini.linkstatus.changed";
        public const string MESSAGE_RECEIVED = "gemini.received.message";
    }
}
