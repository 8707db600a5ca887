/*
 * Maps one fiber group's test data to an .atd report holding a single job, route and cable. The
 * fiber type picks the test port used by every fiber and by the rule. The test direction decides
 * whether each loss reading gives one power entry or two. The checksums are computed last, after
 * each fiber and then the job are complete.
 */
using System;
using System.Linq;
using LANLADOR.Foundation.Mapper;
using ATDDataModel = AtdSerializer.Model;
using Gemini.Models;

namespace Gemini.Shared
{
    /// <summary>
    /// Builds the .atd report of one fiber group: a job named after the project, a route between
    /// the group's two ends and a cable named after the group, with one fiber for each result that
    /// has loss readings (its loss per wavelength and direction, its length, connections and
    /// splices), the limit as the cable's rule, and the checksums of each fiber and of the job.
    /// </summary>
    public class TurboAtdReportMapper : IMap<ATDDataModel.Report, TurboAtdData>
    {
        public ATDDataModel.Report Map(TurboAtdData from)
        {
            var job = new ATDDataModel.ReportJob { Name = from.Project.Name };
            var route = new ATDDataModel.ReportJobRoute { End1 = from.FiberGroup.End1Name, End2 = from.FiberGroup.End2Name };
            var cable = new ATDDataModel.ReportJobRouteCable { CableID = from.FiberGroup.Name };

            // A missing fiber type falls back to single-mode.
            var testPort = from.FiberGroup.FiberType != null && from.FiberGroup.FiberType.IsMultiMode()
                ? ATDDataModel.TestPortTypes.Multimode
                : ATDDataModel.TestPortTypes.Singlemode;
            // A missing direction counts as one-way, so only A-to-Z entries are written.
            bool bidirectional = from.TestSetup.Direction != null && from.TestSetup.Direction.TestDirection == Olts.TestDirections.Bidirectional;

            // Results without loss readings are skipped, and the fibers are written in fiber
            // number order (for example 3, 1, 2 becomes 1, 2, 3).
            foreach (Result result in from.Results.Where(r => r.Data?.LossMeasurements != null && r.Data.LossMeasurements.Count > 0).OrderBy(r => r.Fiber))
            {
                var fiber = new ATDDataModel.CertificationFiberType
                {
                    FiberNumber = (int)result.Fiber,
                    FiberType = testPort,
                    NumberOfConnections = (int)from.FiberGroup.ConnectionCount,
                    NumberOfSplices = (int)from.FiberGroup.SpliceCount,
                    TestMethod = new ATDDataModel.CertificationFiberTypeTestMethod { Name = from.TestSetup.TestMethod?.Text },
                    FiberTypeActual = new ATDDataModel.CertificationFiberTypeFiberTypeActual { Name = from.FiberGroup.FiberType?.Text }
                };

                // The result's overall pass or fail is stamped on each of its readings; readings
                // are not judged one by one.
                var state = result.Passed ? ATDDataModel.ThresholdStates.Pass : ATDDataModel.ThresholdStates.Fail;
                foreach (LossMeasurement loss in result.Data.LossMeasurements)
                {
                    // For example, two wavelengths with bidirectional testing give four entries:
                    // 1310 A-to-Z, 1310 Z-to-A, then the same pair for the next wavelength.
                    fiber.PowerData.Add(CreatePowerData(loss, loss.MainToRemoteLoss, ATDDataModel.TestDirections.AToZ, state));
                    if (bidirectional)
                    {
                        fiber.PowerData.Add(CreatePowerData(loss, loss.RemoteToMainLoss, ATDDataModel.TestDirections.ZToA, state));
                    }
                }

                if (result.Data.LengthMeasurement != null)
                {
                    fiber.LengthData = new ATDDataModel.CertificationFiberTypeLengthData
                    {
                        Value = result.Data.LengthMeasurement.Length,
                        Units = ATDDataModel.DistanceUnitTypes.Meters
                    };
                }

                // Computed only after every field of the fiber is set, because a later change
                // would leave SerializeID not matching the fiber.
                fiber.SerializeID = AtdCrc.CalulateCRC(fiber);
                cable.Fiber.Add(fiber);
            }

            if (from.Limit != null)
            {
                cable.RuleInfo.Add(new ATDDataModel.ReportJobRouteCableRuleInfo
                {
                    Name = from.Limit.Name,
                    TestPort = testPort,
                    RuleResult = from.Results.All(r => r.Passed) ? ATDDataModel.ThresholdStates.Pass : ATDDataModel.ThresholdStates.Fail
                });
            }

            route.Cable.Add(cable);
            job.Route.Add(route);
            // Computed after the route and cable are attached, so the job's checksum covers them.
            job.SerializeID = AtdCrc.CalculateCRC(job);

            var report = new ATDDataModel.Report();
            report.Job.Add(job);
            return report;
        }

        /// <summary>
        /// Builds one power entry in dB at the reading's wavelength in nm, with the given direction
        /// and state.
        /// </summary>
        private static ATDDataModel.PowerThresholdDataType CreatePowerData(LossMeasurement loss, double value, ATDDataModel.TestDirections direction, ATDDataModel.ThresholdStates state)
        {
            return new ATDDataModel.PowerThresholdDataType
            {
                WL = (int)loss.Wavelength,
                WLUnits = ATDDataModel.WavlengthUnitTypes.Nm,
                Value = value,
                Units = ATDDataModel.PowerUnits.DB,
                Direction = direction,
                TimeStamp = DateTimeOffset.FromUnixTimeMilliseconds(loss.Timestamp).UtcDateTime,
                ThresholdState = state
            };
        }
    }
}
