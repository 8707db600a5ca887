/*
 * Exception that carries a message; the error-code client throws it when no property of the
 * response type has the ErrorCode attribute.
 */
using System;
namespace LANLADOR.Foundation.Errors
{
    public class ErrorCodeAttributeMissingException : Exception
    {
        public ErrorCodeAttributeMissingException(string message) : base(message)
        {
        }
    }
}
