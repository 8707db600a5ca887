/*
 * Exception for a failed API request, recording whether the failure was classed as managed.
 */
using System;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class LANLADORApiRequestFailedException : Exception
    {
        public bool IsManagedException { get; set; }
        public Exception Exception { get; set; }

        public LANLADORApiRequestFailedException(string message, Exception exception, bool isManagedException = false) : base(
            message, exception)
        {
            this.IsManagedException = isManagedException;
            // The same exception also goes to the base constructor, so Exception and
            // InnerException refer to one object.
            this.Exception = exception;
        }
    }
}
