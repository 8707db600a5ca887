/*
 * Hardware choice flags plus an engine mode; all flags start false and the mode starts as
 * MULTIMODE.
 */
namespace Gemini.Olts
{
    public class HardwareSelection
    {
        public HardwareSelection()
        {
            HasOlts = HasOpm = HasOls = HasManualOrl = false;
            Mode = EngineModeType.MULTIMODE;
        }

        public EngineModeType Mode { get; set; }
        public bool HasOpm { get; set; }
        public bool HasOls { get; set; }
        public bool HasOlts { get; set; }
        public bool HasManualOrl { get; set; }

        public override bool Equals(object obj)
        {
            var right = obj as HardwareSelection;
            if (right == null)
                return false;
            // Only HasOls, HasOlts and HasOpm are compared, so selections that differ only in Mode
            // or HasManualOrl count as equal.
            return right.HasOls == HasOls && right.HasOlts == HasOlts && right.HasOpm == HasOpm;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
