/*
 * Converts times to milliseconds since the Unix epoch, measured in UTC.
 */
using System;
namespace LANLADOR.AppShell.AppCore
{
    public static class Timestamp
    {
        public static long CurrentTimestamp()
        {
            return TimestampFromDate(DateTime.Now);
        }

        public static long TimestampFromDate(DateTime date)
        {
            // A local-kind date is converted to UTC first. For example, 1970-01-01 00:00:01 UTC
            // yields 1000, and fractional milliseconds are truncated by the cast.
            return (long)date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
