/*
 * Attribute placed on an integer field of an error-code class. It pairs that code with an
 * exception type and an optional message, and the error service reads it to build the exception
 * for that code.
 */
using System;
namespace LANLADOR.Foundation.Errors
{
    public class ErrorCodeException : Attribute
    {
        public ErrorCodeException(Type type) : this(null, type)
        {
        }

        public ErrorCodeException(string message, Type type)
        {
            this.ExceptionType = type;
            this.Message = message;

        }

        public bool HasMessage
        {
            get
            {
                // A null message makes the error service call the exception type's parameterless
                // constructor instead of the one taking a string.
                return Message != null;
            }
        }

        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type ExceptionType
        {
            get;
            set;
        }
    }
}
