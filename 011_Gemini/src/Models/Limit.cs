using Gemini.Models.Constants;
using Gemini.Providers;
using Gemini.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Models
{
    /// <summary>
    /// This class is not completely symmetric to the Galaxy Limit, because
    /// the Galaxy Limit uses configuration files embedded in the wizard, while
    /// - this one downloads them from the server.
    /// </summary>
    public class Limit
    {
        public static readonly string TYPE = "TYPE";
        public static readonly string PARAM_ID = "PARAM_ID";

        public string Id { get; set; }

        public long LastUpdated { get; set; }

        public FiberType FiberType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public CategoryType? CategoryType { get; set; }

        public StandardType? StandardType { get; set; }

        public Double? MaxLength { get; set; }

        public string LossThresholdType { get; set; }
        public const string LOSS_THRESHOLD_NONE = "None";
        public const string LOSS_THRESHOLD_TOTAL = "TotalLoss";
        public const string LOSS_THRESHOLD_FIBER = "FiberLoss";
        public const string LOSS_THRESHOLD_ORL = "ORLLoss";
        public const string CALC_201711 = "Calc_201711";
        public const string CALC_201501 = "Calc_201501";

        //There are 2 correct calc methods:
        //Either 2015 TIA 568-C.0 
        //or the later revision - May 2016 as found in TIA-568-C.0-1

        //One uses that connectors in the middle of the link are double counted. 
        //Because it is assumed that each connector might be 
        //misaligned - thus introducing double the loss.

        //The other method only counts the loss in the middle connectors once.

        //These calculation methods do give slightly different results.
        public Dictionary<long, Double> LossThresholds { get; set; }

        public Double? LossPerSplice { get; set; }

        public Double? LossPerConnector { get; set; }

        public Boolean Archived { get; set; }

        public Boolean Local { get; set; }

        public bool IsCustomTestLimit { get; set; }
        //This makes no sense for the standard TIA-568, etc sets of limits.
        //but we keep it as we need it for the test results screen and custom results screen's
        public Double? LossPerTestCordToTC { get; set; }
        //This makes no sense for the standard TIA-568, etc sets of limits.
        public Double? LossPerTestCordToFUT { get; set; }

        public List<string> ReferenceMethodsSupported { get; set; }

        public string CalculationToUse { get; set; }

        public bool Obsolete { get; set; }

        private IGuardBandingService _guardBand;

        /// <summary>
        /// Creates a limit with an empty set of loss thresholds.
        /// </summary>
        public Limit() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>()) { }

        private Limit(IGuardBandingService guardBand)
        {
            _guardBand = guardBand;
            this.LossThresholds = new Dictionary<long, double>();
        }

        /// <summary>
        /// Checks whether a set of results would pass given this limit.
        /// </summary>
        /// <param name="data">The results we want to check.</param>
        /// <param name="fiberGroup">The fiberGroup to which the fiber belongs.</param>
        /// <returns></returns>
        public bool Passes(ResultData data, FiberGroup fiberGroup)
        {
            // A group with neither an OLTS nor a certification setup never passes, since the test
            // method is needed for guard banding and the thresholds.
            TestSetup setup = fiberGroup.GetTestSetup(TestType.OLTS) ?? fiberGroup.GetTestSetup(TestType.CERTIFICATION);
            if (setup == null)
            {
                return false;
            }

            var lengthMeasurement = data.LengthMeasurement;
            if (lengthMeasurement == null)
            {
                return false;
            }

            double fiberLength = lengthMeasurement.Length;
            if (!PassesLength(fiberLength))
            {
                return false;
            }
            // ORL limits need ORL measurements and every other threshold type needs loss
            // measurements; missing data fails rather than passes.
            if (LossThresholdType != LOSS_THRESHOLD_ORL && data.LossMeasurements == null
                || LossThresholdType == LOSS_THRESHOLD_ORL && data.ORLLossMeasurements == null)
            {
                return false;
            }

            // Guard banding applies to every loss entry in both directions before any threshold is
            // checked, even for ORL limits.
            if (!data.PassesAllRemoteGuardBands(setup.TestMethod) || !data.PassesAllMainGuardBands(setup.TestMethod))
            {
                return false;
            }

            if (LossThresholdType == LOSS_THRESHOLD_ORL)
            {
                return ORLPassesLossAllWavelengths(data.ORLLossMeasurements, fiberGroup, fiberLength);
            }
            else
            {
                return PassesLossAllWavelengths(data.LossMeasurements, fiberGroup, fiberLength);
            }

        }

        /// <summary>
        /// Checks whether the length of a fiber is smaller 
        /// or equal to the max length configured in this limit.
        /// If there is no max length configured, the
        /// test will pass by default.
        /// </summary>
        /// <param name="lengthMetres">Length in metres of the fiber being tested.</param>
        /// <returns></returns>
        public bool PassesLength(double lengthMetres)
        {
            // ORL limits have no length check.
            if (LOSS_THRESHOLD_ORL != LossThresholdType)
            {
                if (MaxLength.HasValue)
                {
                    // Both sides are rounded to whole metres, so 100.4 m passes a 100 m limit, but
                    // 100.5 m, rounded to 100 by banker's rounding, also passes, while 100.6 m
                    // fails.
                    return Math.Round(lengthMetres) <= Math.Round(MaxLength.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether all measurements pass in this limit.
        /// </summary>
        /// <param name="lossMeasurements">List of all measurements we want to test.</param>
        /// <param name="fiberGroup">The fiberGroup to which the fiber belongs.</param>
        /// <param name="length">Length of the fiber being tested.</param>
        /// <returns></returns>
        private bool PassesLossAllWavelengths(List<LossMeasurement> lossMeasurements, FiberGroup fiberGroup,
            double length)
        {
            foreach (LossMeasurement lossMeasurement in lossMeasurements)
            {
                var wavelength = lossMeasurement.Wavelength;
                if (!PassesLoss(length, wavelength, lossMeasurement.MainToRemoteLoss, fiberGroup))
                {
                    return false;
                }

                // The reverse direction is only checked for bidirectional tests; unidirectional
                // tests use only the main-to-remote value.
                if (fiberGroup.IsBidirectionalTest() && !PassesLoss(length, wavelength, lossMeasurement.RemoteToMainLoss, fiberGroup))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks for Return loss for all wavelengths
        /// </summary>
        /// <param name="lossMeasurements"></param>
        /// <param name="fiberGroup"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private bool ORLPassesLossAllWavelengths(List<ORLLossMeasurement> lossMeasurements, FiberGroup fiberGroup,
            double length)
        {
            foreach (ORLLossMeasurement lossMeasurement in lossMeasurements)
            {
                var wavelength = lossMeasurement.Wavelength;
                if (!PassesLoss(length, wavelength, lossMeasurement.MainToRemoteORLLoss, fiberGroup))
                {
                    return false;
                }

                if (fiberGroup.IsBidirectionalTest() && !PassesLoss(length, wavelength, lossMeasurement.RemoteToMainORLLoss, fiberGroup))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether a loss passes in this limit.
        /// If this limit does not contain any thresholds at all, 
        /// then it will pass by default.
        /// If this limit does not contain a threshold for the 
        /// wavelength being tested, it will also pass by default.
        /// </summary>
        /// <param name="lengthMetres">Length in metres of the fiber being tested.</param>
        /// <param name="wavelength">Wavelength of the fiber being tested.</param>
        /// <param name="loss">Loss measured for this wavelength.</param>
        /// <returns>True if test passes limit, else false.</returns>
        public bool PassesLoss(double lengthMetres, long wavelength, Double loss, FiberGroup fiberGroup)
        {
            if (fiberGroup == null)
            {
                return false;
            }

            long connectionCount = fiberGroup.ConnectionCount;
            long spliceCount = fiberGroup.SpliceCount;

            TestSetup setup = fiberGroup.GetTestSetup(TestType.OLTS) ?? fiberGroup.GetTestSetup(TestType.CERTIFICATION);
            if (setup == null)
            {
                return false;
            }

            IGuardBandingService guardBandService = getGuardBandingService();
            // The guard band check runs first, so a loss can fail even at a wavelength this limit
            // has no threshold for.
            if (!guardBandService.Passes(loss, setup.TestMethod))
            {
                return false;
            }

            if (!LossThresholds.ContainsKey(wavelength))
            {
                return true;
            }

            Double lossThreshold = LossThresholds[wavelength];
            if (IsLossThresholdTotal())
            {
                // For total loss, a negative reading always passes, whatever the threshold.
                return loss <= lossThreshold || loss < 0;
            }
            else if (IsLossThresholdOrl())
            {
                // Return loss passes when it is at least the threshold, because higher ORL is
                // better.
                return loss >= lossThreshold; // NOT: loss <= threshold 
            }
            else
            {
                // For fiber loss the stored threshold is per kilometre and becomes a full budget
                // based on length, connectors and splices.
                return loss <= CalculateFiberLossThreshold(lossThreshold,
                    lengthMetres, connectionCount, spliceCount,setup);
            }
        }


        /// <summary>
        /// Determines the fiber loss threshold for the specified wavelength.  If this limit does not 
        /// contain a threshold for the wavelength, or a null FiberGroup is provided then 0 will be
        /// returned.
        /// </summary>
        /// <param name="lengthMetres">Length in metres of the fiber being tested.</param>
        /// <param name="wavelength">Wavelength of the fiber being tested.</param>
        /// <param name="fiberGroup">The fiber group of which the fiber is being tested.</param>
        /// <returns>A fiber loss threshold for the wavelength.</returns>
        public double CalculateFiberLossThreshold(double lengthMetres, long wavelength, FiberGroup fiberGroup)
        {
            if (fiberGroup == null)
            {
                return 0;
            }

            long connectionCount = fiberGroup.ConnectionCount;
            long spliceCount = fiberGroup.SpliceCount;
            TestSetup setup = fiberGroup.GetTestSetup(TestType.OLTS) ?? fiberGroup.GetTestSetup(TestType.CERTIFICATION);
            if (setup == null)
            {
                return 0;
            }

            if (!LossThresholds.ContainsKey(wavelength))
            {
                return 0;
            }

            Double lossThreshold = LossThresholds[wavelength];
            return CalculateFiberLossThreshold(lossThreshold, lengthMetres, connectionCount, spliceCount,setup);
        }

        /// <summary>
        /// Returns true if the limit's losse thresholds are based on total loss.
        /// Returns false otherwise.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsLossThresholdTotal()
        {
            return LossThresholdType == LOSS_THRESHOLD_TOTAL;
        }

        /// <summary>
        /// Returns true if the limit's losse thresholds are based on orl loss.
        /// Returns false otherwise.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsLossThresholdOrl()
        {
            return LossThresholdType == LOSS_THRESHOLD_ORL;
        }

        /// <summary>
        /// Returns true if the limit's losse thresholds are based on fiber loss.
        /// Returns false otherwise.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsLossThresholdFiber()
        {
            return LossThresholdType == LOSS_THRESHOLD_FIBER;
        }

        private double CalculateFiberLossThreshold(double maxLoss, double lengthMetres,
            long numberOfConnectors, long numberOfSplices, TestSetup ts)
        {
            // A TestMethod not handled below under the newer calculation leaves the threshold at
            // 0.
            double threshold = 0;
            Double lossPerConn = LossPerConnector ?? 0;

            if ((CalculationToUse == null) || (CalculationToUse == "") || (CalculationToUse == CALC_201501))
            {
                // Old method, all connectors counted: 3.5 per km over 500 m with 2 connectors at
                // 0.75 and 1 splice at 0.3 gives 1.75 + 1.5 + 0.3 = 3.55.
                threshold = maxLoss * lengthMetres / 1000;
                threshold += (LossPerConnector??0) * numberOfConnectors;
                threshold += (LossPerSplice??0) * numberOfSplices;
            }
            else // TIA 2016 and 2017/1 update of 568-C.0-1
            {
                if (numberOfConnectors < 2)
                {
                    // Newer methods subtract the two end connectors, so the count is raised to at
                    // least 2 so it never goes negative.
                    numberOfConnectors = 2;
                }
                // Changed to method in 2017
                if (ts.TestMethod == TestMethod.ONE_JUMPER || ts.TestMethod == TestMethod.ONE_JUMPER_MODIFIED ||
                    ts.TestMethod == TestMethod.ONE_JUMPER_MPO || ts.TestMethod == TestMethod.SELF_REFERENCE )
                {
                    threshold = maxLoss * lengthMetres / 1000;
                    threshold += (LossPerConnector??0) * (numberOfConnectors - 2);
                    threshold += (LossPerSplice??0) * numberOfSplices;
                    // One-jumper style: the two end connections use the cord-to-FUT loss, falling
                    // back to the per-connector loss. With the example values and no cord values:
                    // 1.75 + 0 + 0.3 + 1.5 = 3.55.
                    threshold += (LossPerTestCordToFUT ?? lossPerConn)*2;
                }
                else if (ts.TestMethod == TestMethod.TWO_JUMPER)
                {
                    threshold = maxLoss * lengthMetres / 1000;
                    threshold += (LossPerConnector??0) * (numberOfConnectors - 2);
                    threshold += (LossPerSplice??0) * numberOfSplices;
                    // Two jumper: one end at full cord-to-FUT loss and the other at cord-to-FUT
                    // minus cord-to-TC, which is zero when both fall back to the per-connector
                    // loss.
                    threshold += (LossPerTestCordToFUT ?? lossPerConn);          // TC side
                    threshold += (LossPerTestCordToFUT ?? lossPerConn)        // FUT side 1
                        - (LossPerTestCordToTC ?? lossPerConn) ;  // TC side
                }
                else if (ts.TestMethod == TestMethod.THREE_JUMPER || ts.TestMethod == TestMethod.THREE_JUMPER_MPO)
                {
                    threshold = maxLoss * lengthMetres / 1000;
                    threshold += (LossPerConnector??0) * (numberOfConnectors - 2);
                    threshold += (LossPerSplice??0) * numberOfSplices;
                    // Three jumper: each end adds only cord-to-FUT minus cord-to-TC, so with no
                    // cord values only fiber length and splices remain.
                    threshold += (LossPerTestCordToFUT ?? lossPerConn)      // FUT side 1
                        - (LossPerTestCordToTC ?? lossPerConn);  // TC side
                    threshold += (LossPerTestCordToFUT ?? lossPerConn)      // FUT side 2
                        - (LossPerTestCordToTC ?? lossPerConn);  // TC side
                }
            }
            return threshold;
        }

        /// <summary>
        /// Make limit as archived.
        /// </summary>
        public void Archive()
        {
            this.Archived = true;
            this.LastUpdated = Timestamp.CurrentTimestamp();
        }

        /// <summary>
        /// Build a list of limits using the LossThresholds dictionary by creating
        /// one limit for each key-value pair, where the key became the limit's 
        /// name and the value, the limit's description.
        /// </summary>
        /// <returns></returns>
        public List<Limit> ToListFromDictionary()
        {
            List<Limit> limits = new List<Limit>();
            foreach (KeyValuePair<long, Double> pair in this.LossThresholds)
            {
                // Each pair becomes a bare Limit: the wavelength as Name and the threshold text as
                // Description; other fields keep their defaults.
                Limit limit = new Limit()
                {
                    Name = pair.Key.ToString(),
                    Description = pair.Value.ToString(),
                    LossThresholdType = this.LossThresholdType
                };
                limits.Add(limit);
            }
            return limits;
        }

        public override string ToString()
        {
            return Name;
        }

        private IGuardBandingService getGuardBandingService()
        {
            // Resolved lazily for instances Json.NET builds without the constructor's injection.
            if (_guardBand == null)
            {
                _guardBand = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>();
            }
            return _guardBand;
        }
    }
}
