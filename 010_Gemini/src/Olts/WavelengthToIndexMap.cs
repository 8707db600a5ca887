/*
 * Translates wavelengths to index numbers and back through two fixed dictionaries built when the
 * class initializes, with 850, 1300, 1310, 1490, 1550 and 1625 mapping to 1 through 6. Values
 * missing from the tables throw MissingRequiredFieldException instead of returning a default.
 */
#region using

using System.Collections.Generic;

#endregion

namespace Gemini.Olts
{
    public static class WavelengthToIndexMap
    {
        #region Methods

        /// <summary>
        /// Example: 1310 gives 3, while 1320 throws.
        /// </summary>
        public static int GetIndexForWavelength(int wavelength)
        {
            if(!_mapWaveToIndex.ContainsKey(wavelength))
            {
                throw new MissingRequiredFieldException("Could not map wavelength to char");
            }
            return _mapWaveToIndex[wavelength];
        }

        public static int GetWavelengthForIndex(int index)
        {
            if(!_mapIndexToWave.ContainsKey(index))
            {
                throw new MissingRequiredFieldException("Could not map index to wavelength");
            }
            return _mapIndexToWave[index];
        }

        private static Dictionary<int, int> CreateWaveToIndexMap()
        {
            var retVal = new Dictionary<int, int>();
            retVal.Add(850, 1);
            retVal.Add(1300, 2);
            retVal.Add(1310, 3);
            retVal.Add(1490, 4);
            retVal.Add(1550, 5);
            retVal.Add(1625, 6);

            return retVal;
        }

        /// <summary>
        /// Must stay an exact mirror of CreateWaveToIndexMap so that every index round-trips to its
        /// wavelength.
        /// </summary>
        private static Dictionary<int, int> CreateIndexToWaveMap()
        {
            var retVal = new Dictionary<int, int>();
            retVal.Add(1, 850);
            retVal.Add(2, 1300);
            retVal.Add(3, 1310);
            retVal.Add(4, 1490);
            retVal.Add(5, 1550);
            retVal.Add(6, 1625);

            return retVal;
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Both maps are public and mutable, so a change made to one map and not to the other
        /// breaks the round trip.
        /// </summary>
        public static Dictionary<int, int> _mapWaveToIndex = CreateWaveToIndexMap();
        public static Dictionary<int, int> _mapIndexToWave = CreateIndexToWaveMap();

        #endregion
    }
}
