/*
 * Exception with only a message. GuardBandingService throws it for reference keys that have no
 * default.
 */
using System;

namespace Gemini.Shared
{
    public class ReferenceTypeNotSupportedException : Exception
    {
        public ReferenceTypeNotSupportedException(string message)
            : base(message)
        {
        }
    }
}
