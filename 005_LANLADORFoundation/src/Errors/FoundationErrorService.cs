/*
 * Maps integer error codes to exception types and back, using attributes on the fields of a type
 * T. The constructor creates an instance of T and scans its fields once. Each integer field tagged
 * with ErrorCodeException registers its value against that attribute, and a field tagged with
 * ErrorCodeUnknownAttribute sets the code returned for unmapped exceptions. GetException builds a
 * new exception on every call and ThrowException throws it. GetErrorCode does the reverse lookup,
 * keyed by the exception's full type name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LANLADOR.Foundation.Common;

namespace LANLADOR.Foundation.Errors
{
    public class FoundationErrorService<T> : IFoundationErrorService<T>
    {
        /// <summary>
        /// Code that GetErrorCode returns for unmapped exceptions, unless a field carries
        /// ErrorCodeUnknownAttribute.
        /// </summary>
        private const int DEFAULT_ERROR_CODE = 1;
        private readonly Dictionary<int, ErrorCodeException> _exceptions;
        private readonly Dictionary<string, int> _errorCodeMap;
        private int _unknownErrorCode;

        public FoundationErrorService()
        {
            _exceptions = new Dictionary<int, ErrorCodeException>();
            _errorCodeMap = new Dictionary<string, int>();
            _unknownErrorCode = DEFAULT_ERROR_CODE;
            PopulateExceptionTypes();
        }

        public bool ContainsException(int errorCode)
        {
            return _exceptions.ContainsKey(errorCode);
        }

        public Exception GetException(int errorCode)
        {
            if (_exceptions.ContainsKey(errorCode))
            {
                var errorCodeException = _exceptions[errorCode];
                if (errorCodeException != null)
                {
                    if (!errorCodeException.HasMessage)
                    {
                        return (Exception)Activator.CreateInstance(errorCodeException.ExceptionType);
                    }
                    else
                    {
                        return (Exception)Activator.CreateInstance(errorCodeException.ExceptionType, errorCodeException.Message);
                    }
                }
            }

            // Reached when the code is absent from the map or its entry is null.
            throw new ExceptionNotFoundException();
        }

        public int GetErrorCode(Exception exception)
        {
            // The lookup uses the exact runtime type name, so a subclass of a registered exception
            // does not match and falls through to the unknown code.
            var typeName  = exception.GetType().ToString();
            if (_errorCodeMap.ContainsKey(typeName))
            {
                return _errorCodeMap[typeName];
            }

            return _unknownErrorCode;
        }

        public void ThrowException(int errorCode)
        {
            throw GetException(errorCode);
        }

        private void PopulateExceptionTypes()
        {
            // T needs a public parameterless constructor. Field values are read from this
            // instance, so instance fields contribute the values their initializers give them.
            var comparitor = (T)Activator.CreateInstance(typeof(T));
            var properties = typeof(T).GetRuntimeFields();
            foreach (var property in properties)
            {
                object value = property.GetValue(comparitor);
                if (value is int)
                {
                    var attribute = property.GetCustomAttribute<ErrorCodeException>();
                    if(attribute!=null){
                        // Add throws ArgumentException when two fields hold the same value, and
                        // the next line throws the same way when two codes name the same exception
                        // type.
                        _exceptions.Add((int)value, attribute);
                        _errorCodeMap.Add(attribute.ExceptionType.ToString(), (int)value);
                    }

                    // If several fields carry this attribute, the last one enumerated wins.
                    if (property.GetCustomAttribute<ErrorCodeUnknownAttribute>() != null)
                    {
                        _unknownErrorCode = (int)value;
                    }
                }
            }
        }
    }
}
