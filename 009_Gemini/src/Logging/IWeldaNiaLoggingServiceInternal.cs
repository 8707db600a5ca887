/*
 * Internal logging service contract that adds a mutable collection of writers, each of which takes
 * a log line.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Logging
{
    internal interface IWeldaNiaLoggingServiceInternal : Foundation.Utils.Logging.IAFLFoundationLoggingService
    {
        ICollection<Action<string>> LogWriters { get; }
    }
}
