/*
 * Callback signature for passing a single log message string.
 */
using LANLADOR.Foundation.Converter;
using System;

namespace LANLADOR.Foundation.Protocols
{
    public delegate void LoggingDelegate(String message);
}
