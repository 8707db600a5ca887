/*
 * Builds the string keys under which loss, ORL and length references are stored and looked up, so
 * a reference taken for one test is found again for a test with the same engine, direction,
 * wavelength and, for MPO, polarity and channel.
 */
using System;

namespace Gemini.Olts
{
    public static class GeminiReferenceUtility
    {
        /// <summary>
        /// Creates the key for the cache dictionary.  The key takes into account the 
        /// engine, physical port, OPM type, direction and the wavelength.
        /// </summary>
        public static string MakeOltsRefKey(this OLTSEngine engine, OPMType opmType,
            TestDirections direction, int wavelength)
        {
            var port = engine.Port;
            // Center ports are folded into their side port, so an engine on LeftCenter uses the
            // same reference keys as Left, and RightCenter the same as Right.
            if (engine.Port == PhysicalPorts.LeftCenter)
            {
                port = PhysicalPorts.Left;
            }
            else if (engine.Port == PhysicalPorts.RightCenter)
            {
                port = PhysicalPorts.Right;
            }
            var engineIdx = GeminiEngineUtility.GetEngineIndex(port);
            var engineKey = String.Format("[OLTSEngine: ID={0}, PhysicalPort={1}]", engineIdx, port);
            // Example: a Left engine at 1310 gives the bracketed engine part, then the OPM type,
            // direction and 1310, joined by '|'.
            return String.Format("{0}|{1}|{2}|{3}", engineKey, opmType, direction, wavelength);
        }

        public static string MakeOrlRefKey(OLTSEngine engine, TestDirections direction, int wavelength)
        {
            // Unlike the OLTS key, this key and the MPO keys use the engine's own string form with
            // no port folding.
            return string.Format("{0}|{1}|{2}", engine, direction, wavelength);
        }

        public static string MakeLengthRefKey(OLTSEngine engine)
        {
            var port = engine.Port;
            if (engine.Port == PhysicalPorts.LeftCenter)
            {
                port = PhysicalPorts.Left;
            }
            else if (engine.Port == PhysicalPorts.RightCenter)
            {
                port = PhysicalPorts.Right;
            }
            var engineIdx = GeminiEngineUtility.GetEngineIndex(port);
            var engineKey = String.Format("[OLTSEngine: ID={0}, PhysicalPort={1}]", engineIdx, port);
            // Only the engine part is returned, so there is one length reference per folded port.
            return engineKey;
        }

        public static string MakeMpoOltsRefKey(OLTSEngine engine, OPMType opmType, TestDirections direction, int wavelength, MPOPolarity polarity, int channel)
        {
            return String.Format("{0}|{1}|{2}|{3}|{4}|{5}", engine, opmType, direction, wavelength, polarity, channel);
        }

        public static string MakeMpoOrlRefKey(OLTSEngine engine, TestDirections direction, int wavelength, int channel)
        {
            return String.Format("{0}|{1}|{2}|{3}", engine, direction, wavelength, channel);
        }

        public static string MakeMpoLengthRefKey(OLTSEngine engine, MPOPolarity polarity, int channel)
        {
            return String.Format("{0}|{1}|{2}", engine, polarity, channel);
        }
}
}
