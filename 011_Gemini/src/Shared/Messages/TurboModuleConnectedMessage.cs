/*
 * Payload-free message signalling that the turbo module has connected.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared.Messages
{
    public class TurboModuleConnectedMessage : MessageBase
    {
    }
}
