/*
 * Builds a test result that holds loss values per wavelength, optional ORL values and a fiber
 * length. The first two constructors take measurements that are already built. The third sorts a
 * mixed list of raw result objects by type and pairs the main-to-remote and remote-to-main
 * readings of each wavelength through WavelengthDirectionAggregator. It then turns each pair into
 * one measurement.
 */
using System.Collections.Generic;
using Gemini.Models;
using Gemini.Olts;

namespace Gemini.Devices
{
    public class OLTSResult
    {
        public OLTSResult(List<LossMeasurement> lossMeasurements, LengthMeasurement lengthMeasurement)
        {
            LengthMeasurement = lengthMeasurement;
            LossMeasurements = lossMeasurements;
        }

        public OLTSResult(List<LossMeasurement> lossMeasurements, List<ORLLossMeasurement> orlLossMeasurements,
            LengthMeasurement lengthMeasurement) : this(lossMeasurements, lengthMeasurement)
        {
            OrlLossMeasurements = orlLossMeasurements;
        }

        /// <summary>
        /// Entries of any type other than LengthTestData, LossTestData or ORLTestData are skipped.
        /// When several length entries appear, the last one wins.
        /// </summary>
        public OLTSResult(IList<object> foundationResults)
        {
            var wavelengthDirectionAggregator = new WavelengthDirectionAggregator<LossTestData>();
            var orlWavelengthDirectionAggregator = new WavelengthDirectionAggregator<ORLTestData>();

            // This value stays in place when the list holds no LengthTestData entry.
            var length = new LengthMeasurement(-1);
            foreach (var res in foundationResults)
            {
                if (res is LengthTestData)
                {
                    var len = (res as LengthTestData);
                    length = new LengthMeasurement(len.Length, len.TimeStamp);
                }

                if (res is LossTestData)
                {
                    var lossRes = (res as LossTestData);
                    // A later loss entry with the same wavelength and direction replaces an
                    // earlier one, because the aggregator writes through the dictionary indexer.
                    wavelengthDirectionAggregator.Add(lossRes.Wavelength, lossRes.TestDirection, lossRes);
                }

                if (res is ORLTestData)
                {
                    var orlRes = (res as ORLTestData);
                    orlWavelengthDirectionAggregator.Add(orlRes.Wavelength, orlRes.TestDirection, orlRes);
                }
            }

            var lossMeasurements = new List<LossMeasurement>();
            var orlLossMeasurements = new List<ORLLossMeasurement>();
            var dictOfLosses = wavelengthDirectionAggregator.GetAll();
            var dictOfOrls = orlWavelengthDirectionAggregator.GetAll();

            foreach (var wavelength in dictOfLosses.Keys)
            {
                var t = dictOfLosses[wavelength];
                // Item1 is the main-to-remote reading and Item2 the remote-to-main reading; a
                // missing remote-to-main reading becomes 0.
                var A = t.Item1.LossMeasurement;
                var B = t.Item2 != null ? t.Item2.LossMeasurement : 0;
                // The wavelength is kept as a double and converted to a long here; Convert.ToInt64
                // rounds to the nearest whole number, so 1310.0 becomes 1310.
                lossMeasurements.Add(new LossMeasurement(System.Convert.ToInt64(wavelength), A, B));
            }

            foreach (var wavelength in dictOfOrls.Keys)
            {
                var t = dictOfOrls[wavelength];
                var A = t.Item1.NormalizedReturnLoss;
                var B = t.Item2 != null ? t.Item2.NormalizedReturnLoss : 0;
                orlLossMeasurements.Add(new ORLLossMeasurement(System.Convert.ToInt64(wavelength), A, B));
            }

            LengthMeasurement = length;
            LossMeasurements = lossMeasurements;
            OrlLossMeasurements = orlLossMeasurements;
        }

        public List<LossMeasurement> LossMeasurements { get; private set; }
        public List<ORLLossMeasurement> OrlLossMeasurements { get; set; }
        public LengthMeasurement LengthMeasurement { get; private set; }
    }
}
