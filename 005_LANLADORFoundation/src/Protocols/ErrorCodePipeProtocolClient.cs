/*
 * Wraps another client and turns the error codes carried in responses into exceptions. The
 * constructor finds the Response property marked with the ErrorCode attribute and fails
 * immediately if there is none. SendRequestForResponse sends through the inner client and reads
 * that property. If the error service maps the code to an exception, it throws that exception;
 * otherwise it returns the first Response property whose type is exactly T.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using LANLADOR.Foundation.Errors;

namespace LANLADOR.Foundation.Protocols
{
    public class ErrorCodePipeProtocolClient<Request, Response, ErrorCodes> : ComposableProtocolClient<Request, Response>
    {
        private readonly IFoundationErrorService<ErrorCodes> _errorCodes;
        private readonly PropertyInfo _errorCodeProperty;

        public ErrorCodePipeProtocolClient(IFoundationErrorService<ErrorCodes> errorService)
        {
            _errorCodes = errorService;
            var properties = typeof(Response).GetRuntimeProperties();
            foreach (var property in properties)
            {
                var mapAttribute = property.GetCustomAttribute<ErrorCode>();
                if (mapAttribute != null)
                {
                    // If several properties carry the attribute, the last one enumerated is used.
                    _errorCodeProperty = property;
                }
            }

            if (_errorCodeProperty == null)
            {
                throw new ErrorCodeAttributeMissingException(string.Format("Type {0} does not have a property with the [ErrorCode] attribute." +
                                                                           "This is required by the ErrorCodePipeProtocolClient", typeof(Response)));
            }
        }

        public override Task<T> SendRequestForResponse<T>(Request request, CancellationToken token, int timeoutMs = -1)
        {
            return Task.Run<T>(() => 
                { 
                    var Response = SendRequest(request, token, timeoutMs);
                    // Wait wraps a failure of the inner request in an AggregateException.
                    Response.Wait();
                    CheckResponseThrowException(Response.Result);
                    return GetTypeFromResult<T>(Response.Result);
                }
            );
        }

        private T GetTypeFromResult<T>(Response response)
        {
            var properties = typeof(Response).GetRuntimeProperties();
            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(T))
                {
                    // The type match is exact, so a property declared as a base type or interface
                    // of T is skipped. With no match the result is default(T), such as null or 0.
                    return (T)property.GetValue(response);
                }
            }

            return default(T);

        }

        private void CheckResponseThrowException(Response response)
        {
            int errorCode = GetErrorCode(response);
            // Codes with no registered exception pass through without throwing.
            if (_errorCodes.ContainsException(errorCode))
            {
                _errorCodes.ThrowException(errorCode);
            }
        }

        private int GetErrorCode(Response response)
        {
            // The unboxing cast requires the property to be declared as int; any other numeric
            // type throws InvalidCastException.
            return (int)_errorCodeProperty.GetValue(response);
        }
    }
}
