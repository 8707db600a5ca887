global using FiberMode = LANLADOR.AppShell.DAL.DataStorage.FiberMode;
using Gemini.Olts;

namespace Gemini.Models.Constants
{
    /// <summary>
    /// Gemini uses the AppShell's fiber modes (SINGLEMODE, MULTIMODE); these members tie them to
    /// the OLTS engine modes.
    /// </summary>
    public static class FiberModeExtensions
    {
        extension(FiberMode)
        {
            /// <summary>
            /// A multimode engine gives MULTIMODE; any other engine mode gives SINGLEMODE.
            /// </summary>
            public static FiberMode FromEngineMode(EngineModeType modeType)
            {
                return modeType == EngineModeType.MULTIMODE ? FiberMode.MULTIMODE : FiberMode.SINGLEMODE;
            }
        }

        extension(FiberMode mode)
        {
            public EngineModeType ToEngineModeType()
            {
                return FiberMode.MULTIMODE.Equals(mode) ? EngineModeType.MULTIMODE : EngineModeType.SINGLEMODE;
            }
        }
    }
}
