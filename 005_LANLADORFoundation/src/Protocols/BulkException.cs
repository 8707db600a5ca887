/*
 * Exception that carries a message; the bulk client raises it for errors the server reports and
 * for replies it cannot decode.
 */
using System;

namespace LANLADOR.Foundation.Protocols
{
    public class BulkException : Exception
    {
        public BulkException(string message) : base(message)
        {
        }
    }
}
