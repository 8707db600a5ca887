/*
 * Message type with no data; its arrival alone carries the information.
 */
namespace Gemini.Olts
{
    public class HardwareActivationCanceledMessage
    {
        public HardwareActivationCanceledMessage()
        {
        }
    }
}
