/*
 * Maps each fiber type and wavelength to a refractive index and turns a list of wavelengths into a
 * matching list of indexes. The table is keyed by the FiberType constant instances, which do not
 * override equality, so only those exact objects find an entry. FiberType is initialized before
 * this table is built.
 */
using System.Collections.Generic;


namespace Gemini.Models.Constants
{
    public class RefractiveIndexes
    {
        //These are the WEB Fribox Values
        private static readonly Dictionary<FiberType, Dictionary<int, double>> IORS = new Dictionary<FiberType, Dictionary<int, double>>
        {
            { FiberType.SMF, new Dictionary<int, double>
            {
                { 1310, 1.4675 },
                { 1490, 1.468 },
                { 1550, 1.4681 },
                { 1625, 1.469 }
            } },
            { FiberType.OS1, new Dictionary<int, double>
            {
                { 1310, 1.4675 },
                { 1490, 1.468 },
                { 1550, 1.4681 },
                { 1625, 1.469 }
            } },
            { FiberType.OS2, new Dictionary<int, double>
            {
                { 1310, 1.467 },
                { 1490, 1.4676 },
                { 1550, 1.4677 },
                { 1625, 1.4686 }
            } },
            { FiberType.MMF, new Dictionary<int, double>
            {
                { 850, 1.482 },
                { 1300, 1.477 }
            } },
            { FiberType.OM1, new Dictionary<int, double>
            {
                { 850, 1.496 },
                { 1300, 1.491 }
            } },
            { FiberType.OM2, new Dictionary<int, double>
            {
                { 850, 1.482 },
                { 1300, 1.477 }
            } },
            { FiberType.OM3, new Dictionary<int, double>
            {
                { 850, 1.482 },
                { 1300, 1.477 }
            } },
            { FiberType.OM4, new Dictionary<int, double>
            {
                { 850, 1.482 },
                { 1300, 1.477 }
            } },
        };
        
        public static List<double> GetIorValues(FiberType fiberType, IList<int> wavelengths)
        {
            var iorValues = new List<double>();
            // The indexer throws KeyNotFoundException for a fiber type missing from IORS and
            // ArgumentNullException for null. Every constant in FiberType.Values has an entry.
            Dictionary<int, double> wavelengthIorMapping = IORS[fiberType];

            // The output keeps the input order and length, with one entry per wavelength including
            // duplicates. An empty list gives an empty result.
            foreach (var wavelength in wavelengths)
            {
                if (wavelengthIorMapping.ContainsKey(wavelength))
                {
                    iorValues.Add(wavelengthIorMapping[wavelength]);
                }
                else
                {
                    // A wavelength not in the fiber's table gets 1.47, so OM3 with 850 and 1310
                    // yields 1.482 and 1.47.
                    iorValues.Add(1.47);
                }
            }
            
            return iorValues;
        }
    }
}
