// Stands in for Mono.Android's Java.Util: UUID, Locale (the host's current culture), Date, TimeZone (the host's
// time zones by their ids), Java.Util.Regex's Pattern (over .NET's regular expressions) and Java.Util.Zip's
// ZipException.
using System;
using System.Linq;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name)
        {
            Guid value;
            if (!Guid.TryParse(name, out value))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            }
            return new UUID(value);
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value.ToString("D");
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo _culture;

        private Locale(System.Globalization.CultureInfo culture)
        {
            _culture = culture;
        }

        /// <summary>The host's culture; the invariant culture reads as en_US, as a device without a choice does.</summary>
        public static Locale Default
        {
            get
            {
                var culture = System.Globalization.CultureInfo.CurrentUICulture;
                return new Locale(string.IsNullOrEmpty(culture.Name) ? new System.Globalization.CultureInfo("en-US") : culture);
            }
        }

        public string Language
        {
            get { return _culture.TwoLetterISOLanguageName; }
        }

        /// <summary>Java's form, language and country joined by an underscore ("en_US").</summary>
        public override string ToString()
        {
            return _culture.Name.Replace("-", "_");
        }

        /// <summary>The BCP 47 form, language and country joined by a hyphen ("en-US").</summary>
        public string ToLanguageTag()
        {
            return _culture.Name;
        }
    }
}

namespace Java.Util
{
    /// <summary>An instant.</summary>
    public class Date : Java.Lang.Object
    {
        /// <summary>Midnight, local time, of the day given as Java's deprecated constructor takes it: year - 1900, month from 0.</summary>
        public Date(int year, int month, int date)
        {
            Instant = new DateTime(year + 1900, 1, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(month).AddDays(date - 1).ToUniversalTime();
        }

        internal DateTime Instant { get; }
    }

    public enum TimeZoneStyle
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A zone of the host's time zone database; an id it doesn't know is GMT, as in Java.</summary>
    public class TimeZone : Java.Lang.Object
    {
        private readonly TimeZoneInfo _zone;

        private TimeZone(string id, TimeZoneInfo zone)
        {
            ID = id;
            _zone = zone;
        }

        public static TimeZone Default
        {
            get { return new TimeZone(TimeZoneInfo.Local.Id, TimeZoneInfo.Local); }
        }

        public string ID { get; }

        public static TimeZone GetTimeZone(string id)
        {
            TimeZoneInfo zone;
            if (id != null && TimeZoneInfo.TryFindSystemTimeZoneById(id, out zone))
                return new TimeZone(id, zone);
            return new TimeZone("GMT", TimeZoneInfo.Utc);
        }

        public bool InDaylightTime(Date date)
        {
            return _zone.IsDaylightSavingTime(TimeZoneInfo.ConvertTimeFromUtc(date.Instant, _zone));
        }

        /// <summary>Long: the zone's standard or daylight name. Short: its offset from GMT ("GMT-05:00", "GMT" at 0), Java's form where it knows no abbreviation.</summary>
        public string GetDisplayName(bool daylight, TimeZoneStyle style, Locale locale)
        {
            if (style == TimeZoneStyle.Long)
                return daylight ? _zone.DaylightName : _zone.StandardName;
            TimeSpan offset = _zone.BaseUtcOffset;
            if (daylight)
            {
                TimeZoneInfo.AdjustmentRule rule = _zone.GetAdjustmentRules().LastOrDefault(r => r.DateStart <= DateTime.UtcNow);
                if (rule != null)
                    offset += rule.DaylightDelta;
            }
            if (offset == TimeSpan.Zero)
                return "GMT";
            return "GMT" + (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString(@"hh\:mm");
        }
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex _whole;

        private Pattern(string regex)
        {
            _whole = new System.Text.RegularExpressions.Regex("\\A(?:" + regex + ")\\z");
        }

        public static Pattern Compile(string regex)
        {
            return new Pattern(regex);
        }

        public Matcher Matcher(string input)
        {
            return new Matcher(_whole, input);
        }
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex _whole;
        private readonly string _input;

        internal Matcher(System.Text.RegularExpressions.Regex whole, string input)
        {
            _whole = whole;
            _input = input;
        }

        /// <summary>Whether the whole input matches.</summary>
        public bool Matches()
        {
            return _whole.IsMatch(_input);
        }
    }
}

namespace Java.Util.Zip
{
    public class ZipException : Java.IO.IOException
    {
        public ZipException(string message) : base(message)
        {
        }
    }
}
