/*
 * Stores a measured fiber length with a timestamp converted from a DateTime, and treats a
 * measurement as valid only when it exists and its length is zero or more.
 */
using Gemini.Providers;
using System;

namespace Gemini.Models
{
    public class LengthMeasurement
    {
        public double Length { get; set; }

        public long Timestamp { get; set; }

        private LengthMeasurement() { }

        public LengthMeasurement(double length, DateTime timestamp)
        {
            Length = length;
            Timestamp = Providers.Timestamp.TimestampFromDate(timestamp);

        }

        /// <summary>
        /// Stamps the measurement with the current UTC time before it is converted by the
        /// two-argument constructor.
        /// </summary>
        public LengthMeasurement(double length) : this(length, DateTime.UtcNow) { }

        public static bool IsValid(LengthMeasurement lengthMeasurement)
        {
            if (lengthMeasurement == null) { return false; }

            return lengthMeasurement.Length >= 0;
        }
    }
}
