/*
 * Bit flags: LeftEngine is one, RightEngine two, and both combined three.
 */
using System;

namespace Gemini.Shared
{
    [Flags]
    public enum Engine
    {
        None = 0,
        LeftEngine = 1 << 0,
        RightEngine = 1 << 1
    }
}
