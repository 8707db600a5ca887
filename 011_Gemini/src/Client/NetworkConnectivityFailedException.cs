/*
 * Thrown by RestClient before sending when no connection is reported.
 */
using System;
namespace Gemini.Client
{
    public class NetworkConnectivityFailedException : Exception
    {
        public NetworkConnectivityFailedException(string message) : base(message)
        {
        }
    }
}
