using System;

namespace Gemini.Olts
{
    /// <summary>
    /// Static conversion helpers for distances, power units and normalized return loss; the class
    /// is abstract only so it cannot be instantiated.
    /// </summary>
    public abstract class Convert
    {
        /// <summary>
        /// The default index of refraction
        /// </summary>
        public const double DEFAULT_IOR = 1.4;

        /// <summary>
        /// A constant calculation used by ORL
        /// </summary>
        public const double ORL_CONSTANT = 0.0389045;

        /// <summary>
        /// A constant used by ORL
        /// </summary>
        public const double ORL_ADD_CONSTANT = 14.6;

        /// <summary>
        /// Convert a raw distance into an actual distance.
        /// </summary>
        /// <param name="rawDistance">The raw distance measurement to convert.</param>
        /// <param name="ior">The index of refraction of the medium.</param>
        /// <returns>The actual distance.</returns>
        public static double RawDistanceToActualDistance(double rawDistance, double ior)
        {
            // Raw distances are expressed at DEFAULT_IOR, so rescale to the given ior; e.g. raw
            // 1000 at ior 1.48 gives 1000*1.4/1.48 ≈ 945.9. An ior of zero yields infinity, not an
            // exception.
            return (rawDistance * DEFAULT_IOR) / ior;
        }

        /// <summary>
        /// Convert an actual distance into a raw distance (distance in the default ior).
        /// </summary>
        /// <param name="actualDistance">The actual distance measurement to convert.</param>
        /// <param name="ior">The index of refraction of the medium.</param>
        /// <returns>The raw distance.</returns>
        public static double ActualDistanceToRawDistance(double actualDistance, double ior)
        {
            // Inverse of RawDistanceToActualDistance; e.g. 945.9 at ior 1.48 gives back about
            // 1000.
            return (actualDistance * ior) / DEFAULT_IOR;
        }

        /// <summary>
        /// Converts a power reading in milliwatts to dBm
        /// </summary>
        /// <param name="milliWatt">power reading in milliwatts</param>
        /// <returns>power reading in dBm</returns>
        public static double MilliWattToDbm(double milliWatt)
        {
            // Zero or negative milliwatts give negative infinity or NaN rather than throwing;
            // CalculateOrl relies on catching those values afterwards.
            return 10.0 * Math.Log10(milliWatt);
        }

        /// <summary>
        /// Converts a power reading in dBm to milliwatts
        /// </summary>
        /// <param name="dBm">power reading in dBm</param>
        /// <returns>power reading in milliwatts</returns>
        public static double DbmToMilliwatt(double dBm)
        {
            // e.g. -10 dBm gives 0.1 mW and 0 dBm gives 1 mW.
            return Math.Pow(10.0, dBm / 10);
        }

        /// <summary>
        /// Calculates the normalized return loss value based on a power measurement.
        /// </summary>
        /// <param name="powerMeasurement">a tested power reading in dBm for a return loss test</param>
        /// <param name="minOrlRef">a cached return loss minimum reference value</param>
        /// <param name="maxOrlRef">a cached return loss maximum reference value</param>
        /// <returns>A normalized return loss measurement</returns>
        public static double CalculateOrl(double powerMeasurement, double minOrlRef, double maxOrlRef)
        {
            var loss_ref_mW = DbmToMilliwatt(minOrlRef);
            var reflect_ref_mW = DbmToMilliwatt(maxOrlRef);
            var test_dBm = DbmToMilliwatt(powerMeasurement);

            double part = 0.0;
            try
            {
                // Floating-point division never throws DivideByZeroException, so equal references
                // give infinity or NaN here, which the checks below absorb.
                part = (test_dBm - loss_ref_mW) / (reflect_ref_mW - loss_ref_mW);
            }
            catch (DivideByZeroException)
            {
                part = 0.0;
            }

            // e.g. test power halfway between the references in mW gives part 0.5, so orl = 3.01 +
            // 14.6 ≈ 17.6 dB.
            var orl = -MilliWattToDbm(part) + ORL_ADD_CONSTANT;
            var orlUpperLimit = CalculateUpperLimit(minOrlRef, maxOrlRef);
            // A test power at or below the minimum reference gives NaN or infinity, reported as
            // the upper limit instead.
            orl = double.IsNaN(orl) || double.IsNegativeInfinity(orl) ? orlUpperLimit : orl;
            // The result is always clamped so it never exceeds the limit derived from the
            // references.
            orl = orl > orlUpperLimit ? orlUpperLimit : orl;
            return orl;
        }

        public static double CalculateUpperLimit(double minOrlRef, double maxOrlRef)
        {
            // The limit grows with the spread between the max and min references plus fixed
            // offsets, and is capped at MAXORLUPPERLIMIT.
            var orl = maxOrlRef - minOrlRef + Miscellaneous.REFERENCEJUMPERINTERNALREFLECTANCE + Miscellaneous.INTERNALORLOFFSET;
            orl = orl > Miscellaneous.MAXORLUPPERLIMIT ? Miscellaneous.MAXORLUPPERLIMIT : orl;
            orl = orl > Miscellaneous.MAXORLUPPERLIMIT ? Miscellaneous.MAXORLUPPERLIMIT : orl;
            return orl; 
        }
    }
}
