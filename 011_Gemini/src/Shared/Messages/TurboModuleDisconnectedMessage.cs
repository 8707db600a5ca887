/*
 * Payload-free message signalling that the turbo module has disconnected.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class TurboModuleDisconnectedMessage : MessageBase
    {
    }
}
