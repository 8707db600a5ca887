/*
 * Converts Gemini OLTS and OPM responses into LossTestData, PowerTestData, ORLTestData,
 * LengthTestData and OPMTestData, and looks up the cached references that loss and ORL values
 * need. GetOltsTestData walks each wavelength index, gathers loss or power items and then ORL
 * items for the chosen directions, and appends one length item last. Raw readings are integers in
 * hundredths and raw length is in quarters. Reference lookups use GeminiReferenceUtility keys and
 * throw ReferenceNotFoundException when nothing matches.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{

    /// <summary>
    /// This static class knows how use Gemini response messages to create test data
    /// </summary>
    public static class GeminiResultsParser
    {
        /// <summary>
        /// Gemini return readings in N/100.0 so divide by this amount to get the proper value.
        /// </summary>
        public const double RESULT_MULTIPLIER = 100.0;

        /// <summary>
        /// Gemini return length in N/4.0 so divide by this amount to get the proper value.
        /// </summary>
        public const double LENGTH_DIVISION = 4.0;

        /// <summary>
        /// Creates a LossTestData based on data received from the OLTS.  The loss measurement is the
        /// reference minus the power measurement.
        /// </summary>
        /// <param name="powerMeasurement">The power measurement received from the OLTS.</param>
        /// <param name="reference">The reference cached on the OLTS.</param>
        /// <param name="direction">The direction that the data correlates to.</param>
        /// <param name="wavelength">The wavelength the reading was taken at.</param>
        /// <param name="opmType">The type of OPM the reading was taken with.</param>
        /// <returns>new LossTestData(...)</returns>
        public static LossTestData GetLossTestData(double powerMeasurement, double reference, TestDirections direction, int wavelength, OPMType opmType)
        {
            // Loss is reference minus power; for example a reference of -5.00 and a power of -7.35
            // give a loss of 2.35.
            var data = new LossTestData
            {
                TimeStamp = DateTime.Now,
                PowerMeasurement = powerMeasurement,
                Reference = reference,
                LossMeasurement = reference - powerMeasurement,
                TestDirection = direction,
                Wavelength = wavelength,
                OpmType = opmType
            };
            return data;
        }



        public static ORLTestData GetNormalizedReturnLossTestData(double powerMeasurement, double minOrlReference, double maxOrlReference, TestDirections direction, int wavelength, OPMType opmType)
        {
            // The normalized value comes from Convert.CalculateOrl, which caps it at the upper
            // limit computed from the two references.
            var data = new ORLTestData
            {
                TimeStamp = DateTime.Now,
                OrlPowerMeasurement = powerMeasurement,
                MinOrlReference = minOrlReference,
                MaxOrlReference = maxOrlReference,
                NormalizedReturnLoss = Convert.CalculateOrl(powerMeasurement, minOrlReference, maxOrlReference),
                TestDirection = direction,
                Wavelength = wavelength,
                OpmType = opmType
            };
            return data;
        }

        public static PowerTestData GetPowerTestData(double powerMeasurement, TestDirections direction, int wavelength, OPMType opmType)
        {
            var data = new PowerTestData
            {
                TimeStamp = DateTime.Now,
                PowerMeasurement = powerMeasurement,
                TestDirection = direction,
                Wavelength = wavelength,
                OpmType = opmType
            };
            return data;
        }

        public static PowerTestData GetPowerRefData(OltsTestParameters parameters, TestDirections direction, int wavelength)
        {
            // Non-MPO tests, where Channel is NO_CHANNEL, use the OLTS key; MPO tests add polarity
            // and channel.
            var key = parameters.Channel == OltsTestParameters.NO_CHANNEL
                ? GeminiReferenceUtility.MakeOltsRefKey(parameters.Engine, parameters.OpmType, direction, wavelength)
                : GeminiReferenceUtility.MakeMpoOltsRefKey(parameters.Engine, parameters.OpmType, direction, wavelength, parameters.Polarity, parameters.Channel);

            if (!parameters.LossReferences.ContainsKey(key))
            {
                // Only when the first key misses does a Base8 test retry with the MethodA key for
                // the same channel; any other polarity checks the same key again and throws.
                if(parameters.Polarity.Equals(MPOPolarity.Base8))
                {
                    key = GeminiReferenceUtility.MakeMpoOltsRefKey(parameters.Engine, parameters.OpmType, direction, wavelength, MPOPolarity.MethodA, parameters.Channel);
                }
                if (!parameters.LossReferences.ContainsKey(key))                    
                {
                    throw new ReferenceNotFoundException(String.Format("Loss Reference not found for key: {0}", key));     
                }
            }
            return parameters.LossReferences[key];
        }

        public static ORLTestData GetMinOrlPowerRefData(OltsTestParameters parameters, TestDirections direction, int wavelength)
        {
            var key = GeminiReferenceUtility.MakeOrlRefKey(parameters.Engine, direction, wavelength);
            // Min and max ORL references share one key format and have no polarity fallback; a
            // miss in either throws.
            if (!parameters.MinOrlReferences.ContainsKey(key))
            {
                throw new ReferenceNotFoundException(string.Format("Min ORL Loss Reference not found for key: {0}", key));
            }
            return parameters.MinOrlReferences[key];
        }

        public static ORLTestData GetMaxOrlPowerRefData(OltsTestParameters parameters, TestDirections direction, int wavelength)
        {
            var key = GeminiReferenceUtility.MakeOrlRefKey(parameters.Engine, direction, wavelength);
            if (!parameters.MaxOrlReferences.ContainsKey(key))
            {
                throw new ReferenceNotFoundException(string.Format("Max ORL Loss Reference not found for key: {0}", key));
            }
            return parameters.MaxOrlReferences[key];
        }

        public static List<object> GetLossOltsTestDataForWavelength(GeminiOltsTestResponse response, OltsTestParameters parameters, int wavelengthIdx)
        {
            // Returns null, not an empty list, when the test type lacks the Olts flag, so callers
            // must check before adding.
            if ((parameters.TestType & TestTypes.Olts) == 0)
                return null;

            int wavelength = response.wavelengths[wavelengthIdx];
            // -1 marks a reading as missing because its list is null or shorter than the index; a
            // raw reading of -1 is treated the same way.
            int powerM2R = -1;
            if (response.power_results_m_to_r != null && wavelengthIdx < response.power_results_m_to_r.Count)
                powerM2R = response.power_results_m_to_r[wavelengthIdx];

            int powerR2M = -1;
            if (response.power_results_r_to_m != null && wavelengthIdx < response.power_results_r_to_m.Count)
                powerR2M = response.power_results_r_to_m[wavelengthIdx];

            // Bidirectional sets both flags, so items come main-to-remote first, then
            // remote-to-main.
            var m2r = parameters.Direction == TestDirections.Bidirectional ||
                      parameters.Direction == TestDirections.MainToRemote;
            var r2m = parameters.Direction == TestDirections.Bidirectional ||
                      parameters.Direction == TestDirections.RemoteToMain;
            var list = new List<object>();

            if (m2r)
            {
                // A missing reading only throws when that direction was requested.
                if (powerM2R == -1)
                {
                    throw new InvalidMessageException("GeminiOltsTestResponse is missing main to remote loss readings.");
                }
                // With references the item is a LossTestData built from the reference's
                // PowerMeasurement; without them it is a plain PowerTestData holding the scaled
                // reading.
                if (parameters.ApplyReferences)
                {
                    var refResult = GetPowerRefData(parameters, TestDirections.MainToRemote, wavelength);
                    // Example: a raw -735 becomes -7.35 before the loss is taken.
                    list.Add(GetLossTestData(powerM2R / RESULT_MULTIPLIER, refResult.PowerMeasurement, TestDirections.MainToRemote, wavelength, parameters.OpmType));
                }
                else
                {
                    list.Add(GetPowerTestData(powerM2R / RESULT_MULTIPLIER, TestDirections.MainToRemote, wavelength, parameters.OpmType));
                }
                    
            }
            if (r2m)
            {
                if (powerR2M == -1)
                {
                    throw new InvalidMessageException("GeminiOltsTestResponse is missing remote to main loss readings.");
                }

                if (parameters.ApplyReferences)
                {
                    var refResult = GetPowerRefData(parameters, TestDirections.RemoteToMain, wavelength);
                    list.Add(GetLossTestData(powerR2M / RESULT_MULTIPLIER, refResult.PowerMeasurement, TestDirections.RemoteToMain, wavelength, parameters.OpmType));
                }
                else
                {
                    list.Add(GetPowerTestData(powerR2M / RESULT_MULTIPLIER, TestDirections.RemoteToMain, wavelength, parameters.OpmType));
                }
            }

            return list;
        }

        public static List<object> GetReturnLossOltsTestDataForWavelength(GeminiOltsTestResponse response, OltsTestParameters parameters, int wavelengthIdx)
        {
            // Same flow as the loss method, but gated by the Orl flag and reading the orl_results
            // lists.
            if ((parameters.TestType & TestTypes.Orl) == 0)
                return null;

            int wavelength = response.wavelengths[wavelengthIdx];
            int orlM2R = -1;
            if (response.orl_results_m_to_r != null && wavelengthIdx < response.orl_results_m_to_r.Count)
                orlM2R = response.orl_results_m_to_r[wavelengthIdx];

            int orlR2M = -1;
            if (response.orl_results_r_to_m != null && wavelengthIdx < response.orl_results_r_to_m.Count)
                orlR2M = response.orl_results_r_to_m[wavelengthIdx];

            var m2r = parameters.Direction == TestDirections.Bidirectional || parameters.Direction == TestDirections.MainToRemote;
            var r2m = parameters.Direction == TestDirections.Bidirectional || parameters.Direction == TestDirections.RemoteToMain;
            var list = new List<object>();

            if (m2r)
            {
                if (orlM2R == -1)
                {
                    throw new InvalidMessageException("GeminiOltsTestResponse is missing main to remote loss readings.");
                }
                if (parameters.ApplyReferences)
                {
                    // Both the min and max ORL references must exist for this direction and
                    // wavelength, or ReferenceNotFoundException stops the whole parse.
                    var minRefResult = GetMinOrlPowerRefData(parameters, TestDirections.MainToRemote, wavelength);
                    var maxRefResult = GetMaxOrlPowerRefData(parameters, TestDirections.MainToRemote, wavelength);
                    var data = GetNormalizedReturnLossTestData(orlM2R / RESULT_MULTIPLIER,
                        minRefResult.OrlPowerMeasurement, maxRefResult.OrlPowerMeasurement,
                        TestDirections.MainToRemote, wavelength, parameters.OpmType);
                        
                    list.Add(data);
                }
                else
                {
                    // Without references the ORL reading is returned as PowerTestData, not
                    // ORLTestData.
                    list.Add(GetPowerTestData(orlM2R / RESULT_MULTIPLIER, TestDirections.MainToRemote, wavelength, parameters.OpmType));
                }
            }
            if (r2m)
            {
                if (orlR2M == -1)
                {
                    throw new InvalidMessageException("GeminiOltsTestResponse is missing remote to main loss readings.");
                }
                if (parameters.ApplyReferences)
                {
                    var minRefResult = GetMinOrlPowerRefData(parameters, TestDirections.RemoteToMain, wavelength);
                    var maxRefResult = GetMaxOrlPowerRefData(parameters, TestDirections.RemoteToMain, wavelength);
                    var data = GetNormalizedReturnLossTestData(orlR2M / RESULT_MULTIPLIER, minRefResult.OrlPowerMeasurement, maxRefResult.OrlPowerMeasurement,
                        TestDirections.RemoteToMain, wavelength, parameters.OpmType); 
                    list.Add(data);
                }
                else
                {
                    list.Add(GetPowerTestData(orlR2M / RESULT_MULTIPLIER, TestDirections.RemoteToMain, wavelength, parameters.OpmType));
                }
            }
            return list;
        }

        /// <summary>
        /// The results of all wavelengths are merged into the list.  Loss data will be first and 
        /// length data will be last.
        /// </summary>
        public static List<object> GetOltsTestData(GeminiOltsTestResponse response, OltsTestParameters parameters)
        {
            var list = new List<object>();

            // Per wavelength, loss or power items come first and ORL items second; two wavelengths
            // tested bidirectionally with both flags set give eight items before the length.
            for (var i = 0; i < response.wavelengths.Count; i++)
            {
                var lossList = GetLossOltsTestDataForWavelength(response, parameters, i);
                if (lossList != null)
                {
                    list.AddRange(lossList);
                }
                lossList = GetReturnLossOltsTestDataForWavelength(response, parameters, i);
                if (lossList != null)
                {
                    list.AddRange(lossList);
                }
            }
            // Length is added once per response, not per wavelength, and only when a length field
            // is nonzero.
            if (HasLength(response))
            {
                var length = GetLengthFromResponse(response);
                var key = parameters.Channel == OltsTestParameters.NO_CHANNEL
                    ? GeminiReferenceUtility.MakeLengthRefKey(parameters.Engine)
                    : GeminiReferenceUtility.MakeMpoLengthRefKey(parameters.Engine, parameters.Polarity, parameters.Channel);
                    
                // The Base8-to-MethodA length fallback applies only when references are applied;
                // otherwise the first key is used as is.
                if (parameters.ApplyReferences && !parameters.LengthReferences.ContainsKey(key))
                {
                    if(parameters.Polarity.Equals(MPOPolarity.Base8))
                    {
                        key = GeminiReferenceUtility.MakeMpoLengthRefKey(parameters.Engine, MPOPolarity.MethodA, parameters.Channel);
                    }
                }

                // A missing dictionary, key or entry leaves the length reference at 0.0 rather
                // than throwing.
                var refLength = 0.0;
                if (parameters.LengthReferences != null && parameters.LengthReferences.ContainsKey(key) && parameters.LengthReferences[key] != null)
                {
                    refLength = parameters.LengthReferences[key].MeasuredLength;
                }
                // IOR and wavelength are fixed at 1.48 and 1550 here, whatever parameters.Iors and
                // Wavelengths hold.
                var data = new LengthTestData
                {
                    TimeStamp = DateTime.Now,
                    Ior = 1.48,
                    Wavelength = 1550,
                    MeasuredLength = length,
                    LengthReference = refLength
                };
                list.Add(data);
            }

            return list;
        }		

        /// <summary>
        ///	Called when we just we just need to return the orl test data results and not apply references or length. 
        /// </summary>
        /// <param name="response">The gemtest data message.</param>
        public static List<object> GetOrlTestData(GeminiOltsTestResponse response)
        {
            var list = new List<object>();

            // Each direction is added only when its list reaches index i, so short or absent lists
            // just yield fewer items; no references, OPM type or normalized value are set.
            for (var i = 0; i < response.wavelengths.Count; i++)
            {
                if (response.orl_results_m_to_r != null && response.orl_results_m_to_r.Count > i)
                {
                    var orlTest = new ORLTestData();
                    var orlM2R = response.orl_results_m_to_r[i];
                    orlTest.OrlPowerMeasurement = orlM2R / RESULT_MULTIPLIER;
                    orlTest.TimeStamp = DateTime.Now;
                    orlTest.TestDirection = TestDirections.MainToRemote;
                    orlTest.Wavelength = response.wavelengths[i];
                    list.Add(orlTest);
                }
                if (response.orl_results_r_to_m != null && response.orl_results_r_to_m.Count > i)
                {
                    var orlTest = new ORLTestData();
                    var orlR2M = response.orl_results_r_to_m[i];
                    orlTest.OrlPowerMeasurement = orlR2M / RESULT_MULTIPLIER;
                    orlTest.TimeStamp = DateTime.Now;
                    orlTest.TestDirection = TestDirections.RemoteToMain;
                    orlTest.Wavelength = response.wavelengths[i];
                    list.Add(orlTest);
                }
            }
            return list;
        }

        private static bool HasLength(GeminiOltsTestResponse response)
        {
            // A response counts as having a length when either field is nonzero; zero in both
            // means no length item.
            return response.length_raw != 0 || response.length != 0;
        }

        private static double GetLengthFromResponse(GeminiOltsTestResponse response)
        {
            if (response.length_raw == 0 && response.length == 0)
            {
                return 0.0;
            }
            // A nonzero length_raw takes precedence and is divided by 4, so 1002 gives 250.5;
            // otherwise length is used unchanged.
            if (response.length_raw == 0)
            {
                return (double) response.length;
            }
            return response.length_raw / LENGTH_DIVISION;
        }

        public static OPMTestData GetOpmTestData(GeminiOpmTestResponse response)
        {
            try
            {
                // Negative tones become -1; only the first wavelength and the first reading are
                // used, and an empty list or any exception yields null after logging.
                var data = new OPMTestData
                {
                    IsWaveId = response.wave_id_detected, 
                    Tone = (response.tone >= 0 ? response.tone : -1) 
                };

                if (response.wavelengths.Count == 0)
                {
                    Logger.GetLogger().Log("GetOpmTestData: {0}", "Invalid wavelength count.");
                    return null;
                }
                data.Wavelength = response.wavelengths[0];

                if (response.readings.Count == 0)
                {
                    Logger.GetLogger().Log("GetOpmTestData: {0}", "Invalid wavelength count.");
                    return null;
                }
                // Scaled by 1/100, so a raw -2050 gives -20.5.
                data.PowerMeasurement = response.readings[0] / RESULT_MULTIPLIER;

                return data;
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log("GetOpmTestData: {0}", ex);
            }
            return null;
        }

        public static Dictionary<string, ORLTestData> MakeORLDataDictionary(OLTSEngine engine, IEnumerable<object> data)
        {
            var dataDictionary = new Dictionary<string, ORLTestData>();
            // Null input gives an empty dictionary.
            if (data == null)
            {
                return dataDictionary;
            }
            foreach (var obj in data)
            {
                // Items that are not ORLTestData are skipped, so a mixed result list can be passed
                // in.
                var orlData = obj as ORLTestData;
                if (orlData != null)
                {
                    // Keys match those GetMinOrlPowerRefData and GetMaxOrlPowerRefData look up;
                    // two ORL items with the same direction and wavelength make Add throw
                    // ArgumentException.
                    var key = GeminiReferenceUtility.MakeOrlRefKey(engine, orlData.TestDirection, (int)orlData.Wavelength);
                    dataDictionary.Add(key, orlData);
                }
            }
            return dataDictionary;
        }
    }
}
