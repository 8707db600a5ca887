/*
 * Exception thrown when no exception is registered for a requested error code.
 */
using System;

namespace LANLADOR.Foundation.Errors
{
    public class ExceptionNotFoundException : Exception
    {
        public ExceptionNotFoundException(): base()
        {
        }
    }
}
