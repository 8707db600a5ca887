/*
 * Copies a LengthTestData property by property into a new instance.
 */
using System;

namespace Gemini.Olts
{
    public static class LengthTestDataExtensions
    {
        /// <summary>
        /// With the default overrideTimeStamp of false, the copy is stamped with DateTime.Now; only
        /// true keeps the source's TimeStamp. A null ldt throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public static LengthTestData GetCopy(this LengthTestData ldt, bool overrideTimeStamp = false)
        {
            return new LengthTestData()
            {
                Ior = ldt.Ior,
                Length = ldt.Length,
                LengthReference = ldt.LengthReference,
                MeasuredLength = ldt.MeasuredLength,
                OpmType = ldt.OpmType,
                TimeStamp = overrideTimeStamp ? ldt.TimeStamp : DateTime.Now,
                TimeZone = ldt.TimeZone,
                UnadjustedLength = ldt.UnadjustedLength,
                Wavelength = ldt.Wavelength
            };
        }
    }
}
