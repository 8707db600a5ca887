/*
 * Thrown when a send is attempted while an earlier request is still pending.
 */
using System;

namespace LANLADOR.Foundation.Protocols
{
    public class MessageInProgressException : Exception
    {
        public MessageInProgressException() : base()
        {
        }
    }
}
