/*
 * Callback signature carrying one received line of text.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    public delegate void OnLineReceived(String line);
}
