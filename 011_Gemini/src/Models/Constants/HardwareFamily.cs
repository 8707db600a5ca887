using Gemini.Olts;

namespace Gemini.Models.Constants
{
    /// <summary>
    /// A test head's engine set together with the fibre mode in use, which decide the jumper and
    /// fibre drawn for MPO tests. Create hands out the shared instances, so families compare by
    /// reference.
    /// </summary>
    public class HardwareFamily
    {
        public static readonly HardwareFamily DCQ_SM = new HardwareFamily(FamilyType.DCQ, FiberMode.SINGLEMODE);
        public static readonly HardwareFamily DCQ_MM = new HardwareFamily(FamilyType.DCQ, FiberMode.MULTIMODE);
        public static readonly HardwareFamily DSM = new HardwareFamily(FamilyType.DSM, FiberMode.SINGLEMODE);
        public static readonly HardwareFamily DMM = new HardwareFamily(FamilyType.DMM, FiberMode.MULTIMODE);

        public FamilyType Type { get; private set; }

        public FiberMode FiberMode { get; private set; }

        private HardwareFamily(FamilyType type, FiberMode fiberMode)
        {
            Type = type;
            FiberMode = fiberMode;
        }

        /// <summary>
        /// The family follows the engines and the fibre mode; a head without both kinds of engine
        /// is DMM for multimode and DSM otherwise, whether it has one engine or two, and on any
        /// port.
        /// </summary>
        public static HardwareFamily Create(bool hasBothSMAndMMEngines, FiberMode fiberMode, PhysicalPorts port, bool isSingleEngine = false)
        {
            if (hasBothSMAndMMEngines)
            {
                return FiberMode.MULTIMODE.Equals(fiberMode) ? DCQ_MM : DCQ_SM;
            }
            return FiberMode.MULTIMODE.Equals(fiberMode) ? DMM : DSM;
        }
    }
}
