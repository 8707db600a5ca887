/*
 * Builds short labels for an engine mode. MULTIMODE gives "MM", and SINGLEMODE or any other value
 * gives "SM". The label ends with a 1-based engine number unless it is for DCQ. The port overload
 * first turns a physical port into an engine index, and the DCQ helper passes engine 0 and drops
 * the number.
 */
using System;
using Gemini.Olts;
using Gemini.Shared;

namespace Gemini.ExtensionMethods
{
    public static class EngineModeTypeExtensionMethod
    {
        public static String GetShortStringForDcq(this EngineModeType engineModeType)
        {
           return  GetShortString(engineModeType, 0, true);
        }

        public static String GetShortString(this EngineModeType engineModeType, PhysicalPorts physicalPort, bool isDCQ=false)
        {
            int engine = GeminiEngineUtility.GetEngineIndex(physicalPort);
            return GetShortString(engineModeType, engine, isDCQ);
                
        }
		
        public static String GetShortString(this EngineModeType engineModeType, int engine, bool isDCQ=false)
        {
            // Example: engine 0 gives "1", so MULTIMODE becomes "MM1"; with isDCQ set it is just
            // "MM".
            var engineStr = isDCQ ? string.Empty : $"{engine + 1}";

            switch (engineModeType)
            {
                case EngineModeType.MULTIMODE:
                    return $"MM{engineStr}";
                case EngineModeType.SINGLEMODE:
                default:
                    return $"SM{engineStr}";
            }
        }
    }
}
