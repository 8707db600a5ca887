/*
 * Plain notification type that carries no data and has no messenger base class.
 */
namespace Gemini.Shared
{
    public class OpmDeviceDeActivatedMessage
    {
        public OpmDeviceDeActivatedMessage()
        {
        }
    }
}
