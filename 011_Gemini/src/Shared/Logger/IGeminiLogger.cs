using System;

namespace Gemini.Shared.Logger
{
    /// <summary>
    /// An interface shared by all platforms
    /// to log information.
    /// </summary>
    public interface IGeminiLogger
    {
        /// <summary>
        /// Arguments are filled into format as format specifiers.
        /// </summary>
        void Info(String format, params object[] args);

        void Error(String format, params object[] args);

    }
}
