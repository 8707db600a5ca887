using System;
using System.Collections.Generic;

namespace Gemini
{
    /// <summary>
    /// Callback signatures for connection, discovery and error events. The device-id list may hold
    /// several ids from one discovery.
    /// </summary>
    public delegate void OnConnectionClosedListener();

    public delegate void OnConnectionEstablishedListener();

    public delegate void OnConnectionFailedListener();

    public delegate void OnDeviceIdFoundListener(IList<string> deviceIds);

    // Error callbacks use Gemini.Olts.OnErrorListener, the one the OLTS clients take.

    public delegate void OnHardwareFoundListener(object hardware);
}
