/*
 * Base exception for sync failures, carrying an IsManagedException flag through every constructor.
 * Overloads taking a format and args build the message with string.Format.
 */
using System;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class LANLADORSyncFailedException : Exception
    {
        public LANLADORSyncFailedException(bool isManagedException)
        {
            IsManagedException = isManagedException;
        }

        public LANLADORSyncFailedException(bool isManagedException, string message)
            : base(message)
        {
            IsManagedException = isManagedException;
        }

        /// <summary>
        /// string.Format runs during construction, so a format string that refers to more arguments
        /// than given throws FormatException here.
        /// </summary>
        public LANLADORSyncFailedException(bool isManagedException, string format, params object[] args)
            : base(string.Format(format, args))
        {
            IsManagedException = isManagedException;
        }

        public LANLADORSyncFailedException(bool isManagedException, string message, Exception innerException)
            : base(message, innerException)
        {
            IsManagedException = isManagedException;
        }

        public LANLADORSyncFailedException(bool isManagedException, string format, Exception innerException,
            params object[] args)
            : base(string.Format(format, args), innerException)
        {
            IsManagedException = isManagedException;
        }

        /// <summary>
        /// The flag has a private setter, so it is fixed once the constructor has run.
        /// </summary>
        public bool IsManagedException { get; private set; }
    }
}
