/*
 * Defines an exception for cloud connection state errors; each constructor passes its message, and
 * optionally an inner exception, to the base Exception.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class CloudConnectionStateException : Exception
    {
        public CloudConnectionStateException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public CloudConnectionStateException(string message) : base(message)
        {
        }
        public CloudConnectionStateException(string message, CloudConnectionStateEnum attemptedState, List<CloudConnectionStateEnum> allowedStates) : base(message)
        {
        }
        /// <summary>
        /// Returns fixed text, so the message, inner exception and stack trace never show in this
        /// string.
        /// </summary>
        public override string ToString()
        {
            return "[CloudConnectionStateException]";
        }
    }
}
