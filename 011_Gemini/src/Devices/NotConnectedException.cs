using System;

namespace Gemini.Devices
{
    /// <summary>
    /// Raised when a device is asked for while its module is not connected.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message) : base(message)
        {
        }
    }
}
