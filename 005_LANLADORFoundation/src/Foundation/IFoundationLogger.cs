/*
 * Logging hook taking a format string with arguments to fill it.
 */
using System;

namespace Foundation
{
    public interface IFoundationLogger
    {
        void Log(String format, params Object[] args);
    }
}
