/*
 * Converts times to milliseconds since the Unix epoch.
 */
namespace Gemini.Providers
{
    using System;

    public static class Timestamp
    {
        public static Int64 CurrentTimestamp()
        {
            return TimestampFromDate(DateTime.Now);
        }

        public static Int64 TimestampFromDate(DateTime date)
        {
            // ToUniversalTime runs first, so a local value such as DateTime.Now is shifted to UTC
            // before the epoch is subtracted. The cast truncates fractional milliseconds; one
            // second after the epoch gives 1000.
            return (Int64)(date.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds;
        }
    }
}
