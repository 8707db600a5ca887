/*
 * Message carrying one exception, set at construction and read-only afterward.
 */
using System;

namespace Gemini.Olts
{
    public class HardwareActivationErrorMessage
    {
        public HardwareActivationErrorMessage(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
