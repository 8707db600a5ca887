/*
 * Exception type with no message, recognized by its type alone.
 */
#region using

using System;

#endregion

namespace Gemini.Olts
{
    public class RemoteOrlOldReferenceException : Exception
    {
        public RemoteOrlOldReferenceException()
        {
        }
    }
}
