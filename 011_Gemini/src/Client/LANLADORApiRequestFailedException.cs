/*
 * Exception for a failed API call that keeps the causing exception both as InnerException and in
 * its own Exception property, plus an IsManagedException flag.
 */
using System;

namespace Gemini.Client
{
    public class LANLADORApiRequestFailedException : Exception
    {
        public Boolean IsManagedException { get; set; }

        /// <summary>
        /// The exception related to the API call
        /// </summary>
        public Exception Exception { get; set; }

        public LANLADORApiRequestFailedException(String message, Exception exception, Boolean isManagedException) : base(message, exception)
        {
            IsManagedException = isManagedException;
            Exception = exception;
        }

        /// <summary>
        /// The two-argument form sets IsManagedException to false.
        /// </summary>
        public LANLADORApiRequestFailedException(String message, Exception exception) : this(message, exception, false)
        {
        }
    }
}
