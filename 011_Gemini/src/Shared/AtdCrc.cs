using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using ATDDataModel = AtdSerializer.Model;
using Gemini.Models;

namespace Gemini.Shared
{
    /// <summary>
    /// Produces 16-bit checksums over fiber measurements and whole jobs so that later edits to
    /// exported values can be detected. The string built here must stay exactly the same, or stored
    /// checksums will no longer match.
    /// </summary>
    public static class AtdCrc
    {

        /// <summary>
        /// Calulate CRC for a single fiber
        /// </summary>
        /// <param name="fiber"></param>
        /// <returns></returns>
        public static UInt16 CalulateCRC(AtdSerializer.Model.CertificationFiberType fiber)
        {
            // Fiber is broke out into:
            //  - CertificationFiberTypePowerData - array of CertificationDataType
            //  - CertificationFiberTypeMandrelData - mandrel size (used by calculation)
            //  - CertificationFiberTypeLengthData - fiber length (used by calculation)

            UInt16 usnFiberCRC = GetFiberCRC(fiber.PowerData, fiber.MandrelData, fiber.LengthData);
            return usnFiberCRC;
        }

         /// <summary>
         /// Calculate CRC code for the fiber based on ATD D3.03 specification
         /// </summary>
         /// <param name="powerData"></param>
         /// <param name="mandrel"></param>
         /// <param name="length"></param>
         /// <param name="builder"></param>
         /// <returns></returns>
        private static UInt16 GetFiberCRC(
            Collection<ATDDataModel.PowerThresholdDataType> powerData,
            ATDDataModel.CertificationFiberTypeMandrelData mandrel,
            ATDDataModel.CertificationFiberTypeLengthData length,
            System.Text.StringBuilder builder = null)
        {
            //===  STEP - 1: Create the list of values in the CRC calculation===//

            // Add all values to a list so we can sort them and use to create CRC
            List<double> values = new List<double>();

            // Add Power Data
            // Parse direction elements
            if (powerData != null)
            {
                // Values are pooled with mandrel and length data and sorted later, so the input
                // order and which field a number came from do not affect the result.
                foreach (ATDDataModel.PowerThresholdDataType power in powerData)
                {
                    if (power.Value != null)
                    {
                        values.Add(power.Value.Value);

                    }
                    if (power.Reference != null)
                    {
                        values.Add(power.Reference.Value);
                    }
                }
            }

            //Add Mandrel Data
            if (mandrel != null)
            {
                if (mandrel.Size != null)
                {
                    values.Add(mandrel.Size.Value);
                }
            }

            // Add Length Data
            if (length != null)
            {
                if (length.Value != null)
                {
                    values.Add(length.Value.Value);
                }
            }

            //=== STEP - 2: Sort and CRC ===//
            values.Sort();

            // Create the CRC Calculation StringBuilder if it is not passed in
            if (builder is null)
            {
                builder = new StringBuilder();
            }

            // Now loop through the sorted list and add to our string builder
            for (int iCnt = 0; iCnt < values.Count; iCnt++)
            {
                // Zero values are left out, so a zero reading and a missing reading give the same
                // CRC.
                if (values[iCnt] != 0)
                {
                    builder.Append(values[iCnt].ToString(CultureInfo.InvariantCulture));
                }
            }

            // Numbers are joined with no separator; 1.2 followed by 3 gives the same text as 1.23.
            string strCRCCalc = builder.ToString();

            // Do the CRC Calculation
            UInt16 usnFiberCRC = ByteArrayUtil.CRCUpdate(0, strCRCCalc); // Step -7: Update EFL

            return usnFiberCRC;
        }


        /// <summary>
        /// Calculates CRC for the entire job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static UInt16 CalculateCRC(ATDDataModel.ReportJob job)
        {
            // Unlike the per-fiber CRC, values here are hashed in document order without sorting.
            // Reordering routes, cables or fibers changes the result.
            StringBuilder builder = new StringBuilder();
            builder.Append(job.Name);

            // Route, Cable, Fiber and RuleInfo must be non-null, since Count is read without a
            // check.
            for (int iCntSubJob = 0; iCntSubJob < job.Route.Count; iCntSubJob++)
            {
                var subJob = job.Route[iCntSubJob];
                builder.Append(subJob.End1 + "_" + subJob.End2);
                for (int iCntCable = 0; iCntCable < subJob.Cable.Count; iCntCable++)
                {
                    var cable = subJob.Cable[iCntCable];
                    builder.Append(cable.CableID);

                    // Process each fiber
                    for (int iCntFib = 0; iCntFib < cable.Fiber.Count; iCntFib++)
                    {

                        var fib = cable.Fiber[iCntFib];

                        // Do CRC Calculations for each fiber
                        builder.Append(fib.FiberNumber.ToString());

                        // Step - 2: Update Prefix Loss
                        if (fib.PowerData != null)
                        {
                            foreach (var pwrVal in fib.PowerData)
                            {
                                if (pwrVal.Value is object)
                                {
                                    builder.Append(pwrVal.Value.Value.ToString(CultureInfo.InvariantCulture));
                                }
                                if (pwrVal.Reference is object)
                                {
                                    builder.Append(pwrVal.Reference.Value.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }

                        if (fib.MandrelData is object)
                        {
                            if (fib.MandrelData.Size is object)
                            {
                                builder.Append(fib.MandrelData.Size.Value.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        // Add Length Data
                        if (fib.LengthData is object)
                        {
                            if (fib.LengthData.Value is object)
                            {
                                builder.Append(fib.LengthData.Value.Value.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        //Add Timestamp and instrument info
                        if (fib.PowerData is object && fib.PowerData.Count >= 1 && fib.PowerData[0].InstrumentInfo is object)
                        {

                            //Add time stamp info
                            builder.Append(fib.PowerData[0].TimeStamp.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));

                            //Add list ofinstrument info
                            foreach (var instrInfo in fib.PowerData[0].InstrumentInfo)
                            {
                                builder.Append(instrInfo.ModelKey);
                            }

                        }
                        else if (fib.LengthData is object && fib.LengthData.InstrumentInfo is object)
                        {
                            // Use the length data's own time stamp (when set) and instrument info.
                            builder.Append(fib.LengthData.TimeStamp?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                            foreach (var instrInfo in fib.LengthData.InstrumentInfo)
                            {
                                builder.Append(instrInfo.ModelKey);
                            }
                        }

                        // Ad Connections, Splices, Test Method, fiber type
                        builder.Append(fib.NumberOfConnections.ToString());
                        builder.Append(fib.NumberOfSplices.ToString());
                        // TestMethod and FiberTypeActual must be non-null.
                        builder.Append(string.Format("{0}_{1}_{2}", fib.FiberType, fib.TestMethod.Type.ToString(), fib.TestMethod.JumperType));
                        builder.Append(fib.FiberTypeActual.Name);

                    } // end of fiber loop

                    // Check if we have any cable rule info
                    for (int iCntRuleInfo = 0; iCntRuleInfo < cable.RuleInfo.Count; iCntRuleInfo++)
                    {
                        var ruleInfo = cable.RuleInfo[iCntRuleInfo];
                        builder.Append(ruleInfo.Name);
                        builder.Append(ruleInfo.RuleResult);

                    } // end of rule info

                } // End of Cable loop

            } // end of subROute loop

            //=== Do the final CRC calculation ===//
            string crcInfo = builder.ToString();
            // Characters above 0xFF are clamped to 0xFF before hashing, so non-Latin-1 names
            // collide with each other.
            UInt16 usnJobCRCValue = ByteArrayUtil.CRCUpdate(0, crcInfo);

            return usnJobCRCValue;
        }



    }
}
