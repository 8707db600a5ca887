/*
 * Logger whose Info and Error both pass the format string and arguments to the same Output method,
 * so both levels are handled identically.
 */
using System;

namespace Gemini.Shared.Logger
{
    public class GeminiLogger : IGeminiLogger
    {
        public void Info(string format, params object[] args)
        {
            Output(format, args);
        }

        private static void Output(string format, object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
            }
        }

        public void Error(string format, params object[] args)
        {
            Output(format, args);
        }
    }
}
