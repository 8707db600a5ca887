/*
 * Reads time zone data through Java.Util.TimeZone; GetLocalTimezone returns the ID of the device's
 * default zone.
 */
using Gemini.Shared;
using Java.Util;

namespace Gemini.Services
{
    public class TimezoneService : ITimezoneService
    {
        public string GetLocalTimezone()
        {
            return TimeZone.Default.ID;
        }

        public string GetTzAbbreviation(string timezoneId, long date)
        {
            var time = TimeZone.GetTimeZone(timezoneId);
            return "";
        }
    }
}
