/*
 * Exception type whose caller-supplied message is passed unchanged to the base Exception.
 */
using System;

namespace Gemini.Olts
{
    public class CouldNotSendMessageException : Exception
    {
        public CouldNotSendMessageException(string message)
            : base(message)
        {
        }
    }
}
