// Stands in for Mono.Android's Java.Util: UUID, Locale (the host's current culture) and Java.Util.Zip's ZipException.
using System;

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
