/*
 * Message carrying one HardwareSelection, set at construction and read-only afterward.
 */
namespace Gemini.Olts
{
    public class HardwareSelectionDeactivatedMessage
    {
        public HardwareSelectionDeactivatedMessage(HardwareSelection selection)
        {
            Selection = selection;
        }
        public HardwareSelection Selection { get; private set; }
    }
}
