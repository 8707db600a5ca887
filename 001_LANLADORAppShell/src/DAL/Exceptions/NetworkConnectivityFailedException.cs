/*
 * Exception carrying only a message, for a failed network connectivity check.
 */
using System;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class NetworkConnectivityFailedException : Exception
    {
        public NetworkConnectivityFailedException(string message) : base(message)
        {
        }
    }
}
