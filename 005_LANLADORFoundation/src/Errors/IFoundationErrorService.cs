/*
 * Maps integer error codes to exceptions and back, and can throw or test for a code's exception.
 */
using System;

namespace LANLADOR.Foundation.Errors
{
    public interface IFoundationErrorService<T>
    {
        void ThrowException(int errorCode);

        Exception GetException(int errorCode);

        int GetErrorCode(Exception exception);

        bool ContainsException(int errorCode);
    }
}
