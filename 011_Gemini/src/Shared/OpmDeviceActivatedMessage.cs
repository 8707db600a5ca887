using Gemini.Olts;
using System.Collections.Generic;

namespace Gemini.Shared
{
    /// <summary>
    /// Notifies the system that a new OPM device interface has been added.
    /// </summary>
    public class OpmDeviceActivatedMessage
    {
        /// <summary>
        /// Keeps the engine list passed in without copying it, so later changes to that list are
        /// seen through Engines.
        /// </summary>
        public OpmDeviceActivatedMessage(IOPM opm, List<OLTSEngine> engines)
        {
            Device = opm;
            Engines = engines;
        }

        public IOPM Device { get; private set; }
        public List<OLTSEngine> Engines { get; private set; }
    }
}
