/*
 * Exception type with no message, recognized by its type alone.
 */
using System;

namespace Gemini.Olts
{
    public class OpmAlreadyStopppedException : Exception
    {
        public OpmAlreadyStopppedException()
        {
        }
    }
}
