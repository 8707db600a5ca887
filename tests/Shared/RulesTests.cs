/*
 * Checks the rules the results screens apply: limit pass checks against total or fiber-based loss
 * thresholds and length, test setup completeness and failure, and guard-band checks with default
 * and preference-overridden bands. Helpers build a group with two connections and one splice
 * around a bidirectional two-jumper OLTS setup, plus result data where only the 1310 reading and
 * the length vary, so each test changes just the value under check.
 */
using System.Collections.Generic;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Shared;
using Xunit;

namespace Gemini.Tests.Shared
{
    /// <summary>Limits, test setups and guard banding as the results screens apply them.</summary>
    public class RulesTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this registration runs before each one.
        /// </summary>
        public RulesTests()
        {
            SharedServices.Register();
        }

        private static FiberGroup Group(TestSetup setup)
        {
            // These counts feed the connector and splice budget in the fiber-loss test.
            var group = new FiberGroup { ConnectionCount = 2, SpliceCount = 1 };
            group.TestSetups.Add(setup);
            return group;
        }

        private static TestSetup OltsSetup(bool runOrl = false)
        {
            var setup = TestSetup.CreateTestSetup();
            setup.TestMethod = TestMethod.TWO_JUMPER;
            setup.Direction = Direction.BIDIRECTIONAL;
            setup.RunOLTSTest = true;
            setup.RunORLTest = runOrl;
            return setup;
        }

        /// <summary>
        /// The 1550 reading stays at 0.2 and has no threshold in these limits, so only the 1310
        /// value decides the loss result.
        /// </summary>
        private static ResultData Data(double loss1310, double length)
        {
            return new ResultData
            {
                LossMeasurements = new List<LossMeasurement> { new LossMeasurement(1310, loss1310, loss1310), new LossMeasurement(1550, 0.2, 0.2) },
                LengthMeasurement = new LengthMeasurement(length)
            };
        }

        private static Limit TotalLossLimit()
        {
            var limit = new Limit { LossThresholdType = Limit.LOSS_THRESHOLD_TOTAL, MaxLength = 100 };
            limit.LossThresholds[1310] = 1.5;
            return limit;
        }

        [Fact]
        public void LimitPassesOnlyWithinLossAndLength()
        {
            var group = Group(OltsSetup());
            var limit = TotalLossLimit();

            // 1.0 is within the 1.5 threshold and 90 within MaxLength 100; the next two break loss
            // and length in turn.
            Assert.True(limit.Passes(Data(1.0, 90), group));
            Assert.False(limit.Passes(Data(2.0, 90), group));
            Assert.False(limit.Passes(Data(1.0, 150), group));
            // A reading below the guard band fails even though it is under the threshold.
            Assert.False(limit.Passes(Data(-0.5, 90), group));
        }

        [Fact]
        public void FiberLossLimitBudgetsLengthConnectorsAndSplices()
        {
            var group = Group(OltsSetup());
            var limit = new Limit { LossThresholdType = Limit.LOSS_THRESHOLD_FIBER, LossPerConnector = 0.75, LossPerSplice = 0.3 };
            limit.LossThresholds[1310] = 3.5;

            // The expected 3.55 is 1.75 from the length term, plus 2 connectors × 0.75 and 1
            // splice × 0.3 from the group.
            Assert.Equal(3.55, limit.CalculateFiberLossThreshold(500, 1310, group), 6);
            Assert.True(limit.PassesLoss(500, 1310, 3.5, group));
            Assert.False(limit.PassesLoss(500, 1310, 3.6, group));
        }

        [Fact]
        public void TestSetupIsCompleteOnlyWithEveryEnabledTestAndFailsOnItsLimit()
        {
            var setup = OltsSetup(runOrl: true);
            var group = Group(setup);
            var data = Data(2.0, 90);

            // ORL is enabled, so data without ORL measurements is incomplete until they are added.
            Assert.False(setup.IsComplete(data));
            data.ORLLossMeasurements = new List<ORLLossMeasurement> { new ORLLossMeasurement(1310, 45, 45) };
            Assert.True(setup.IsComplete(data));

            // 2.0 is over the 1.5 threshold; with a null limit the same data does not fail.
            Assert.True(setup.IsFailed(TotalLossLimit(), null, group, data));
            Assert.False(setup.IsFailed(TotalLossLimit(), null, group, Data(1.0, 90)));
            Assert.False(setup.IsFailed(null, null, group, data));
        }

        [Fact]
        public void GuardBandsUseDefaultsUntilAPreferenceOverridesThem()
        {
            var preferences = new MemoryPreferences();
            var guardBand = new GuardBandingService(preferences);

            // By default, one-jumper tests allow readings down to -0.1 and self-reference tests
            // allow readings just above -0.25.
            Assert.True(guardBand.Passes(-0.1, TestMethod.ONE_JUMPER));
            Assert.False(guardBand.Passes(-0.11, TestMethod.ONE_JUMPER));
            Assert.True(guardBand.Passes(-0.24, TestMethod.SELF_REFERENCE));
            Assert.False(guardBand.Passes(-0.25, TestMethod.SELF_REFERENCE));

            // The override widens the one-jumper band to -0.3, so -0.25 now passes.
            preferences.SetValueForKey("TIA_526_7_A_1", "-0.3");
            Assert.True(guardBand.Passes(-0.25, TestMethod.ONE_JUMPER));
            // A later service keeps the stored override: defaults are cleared once per install.
            Assert.False(new GuardBandingService(preferences).Passes(-0.31, TestMethod.ONE_JUMPER));
            Assert.True(new GuardBandingService(preferences).Passes(-0.3, TestMethod.ONE_JUMPER));
        }

        [Fact]
        public void TheCustomConnectionMappingIsLabelledCustom()
        {
            Assert.Equal(TranslationKeys.Key.TRANSLATION_MPO_POLARITY_CUSTOM, MpoConnectionMapping.ForId("Custom").Key);
        }
    }
}
