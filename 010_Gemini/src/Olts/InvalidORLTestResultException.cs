/*
 * Exception type whose caller-supplied message is passed to the base Exception.
 */
#region using

using System;

#endregion

namespace Gemini.Olts
{
    public class InvalidORLTestResultException : Exception
    {
        public InvalidORLTestResultException(string message)
            : base(message)
        {
        }
    }
}
