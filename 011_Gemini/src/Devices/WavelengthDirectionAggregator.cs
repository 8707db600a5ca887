/*
 * Collects results of type T in two dictionaries keyed by wavelength, one for each test direction,
 * and later pairs them per wavelength. Add routes each result by its direction. GetAll returns one
 * tuple per wavelength, with main-to-remote first, remote-to-main second, and default(T) for a
 * missing side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Models.Constants;
using Gemini.Olts;

namespace Gemini.Devices
{
    // have to put olts info into one object/dictionary
    // because a remote test and a main test can be at the
    // same wavelength and same fiber
    public class WavelengthDirectionAggregator<T>
    {
        private readonly Dictionary<Double, T> _mainToRemote;
        private readonly Dictionary<Double, T> _remoteToMain;

        public WavelengthDirectionAggregator()
        {
            _mainToRemote = new Dictionary<Double, T>();
            _remoteToMain = new Dictionary<Double, T>();
        }

        /// <summary>
        /// Any direction other than MainToRemote goes to the remote-to-main dictionary. An existing
        /// entry for the same wavelength and direction is overwritten.
        /// </summary>
        public void Add(Double wavelength, TestDirections direction, T result)
        {
            (direction == TestDirections.MainToRemote ? _mainToRemote : _remoteToMain)[wavelength] = result;
        }

        public Dictionary<Double, Tuple<T, T>> GetAll()
        {
            var wavelengthList = new List<Double>(_mainToRemote.Keys);
            var remoteWavelengthList = new List<Double>(_remoteToMain.Keys);
            var dictList = new Dictionary<Double, Tuple<T, T>>();
            // Union drops duplicates, so a wavelength seen in both directions yields one key.
            // Double keys compare exactly, so 1310.0 and 1310.0000001 stay separate.
            var unionOfWavelengths = System.Linq.Enumerable.Union(wavelengthList, remoteWavelengthList);

            foreach (var nm in unionOfWavelengths)
            {
                var a = _mainToRemote.ContainsKey(nm) ? _mainToRemote[nm] : default(T);
                var b = _remoteToMain.ContainsKey(nm) ? _remoteToMain[nm] : default(T);
                var ab = Tuple.Create(a, b);
                dictList[nm] = ab;
            }
            return dictList;
        }

        public virtual IList<KeyValuePair<double, Tuple<T, T>>> GetListOfKeyValuePairs()
        {
            return this.GetAll().ToList();
        }

        /// <summary>
        /// Counts stored entries, not wavelengths: 1310 in both directions counts 2, while GetAll
        /// gives one pair.
        /// </summary>
        public int GetResultCount()
        {
            return this._mainToRemote.Count + this._remoteToMain.Count;
        }
    }
}
