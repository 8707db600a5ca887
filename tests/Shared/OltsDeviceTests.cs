/*
 * Drives OLTSDevice against EmulatedOLTS, from referencing through a loss test. The constructor
 * registers the in-memory services the device resolves. Each awaited step is bounded by WaitAsync,
 * so a hung step fails the test after ten seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Devices;
using Gemini.Models.Constants;
using Gemini.Olts;
using Xunit;

namespace Gemini.Tests.Shared
{
    /// <summary>OLTSDevice references and tests through the emulated OLTS.</summary>
    public class OltsDeviceTests
    {
        public OltsDeviceTests()
        {
            SharedServices.Register();
        }

        [Fact]
        public async Task LossTestOnTheEmulatedOltsGivesAResultPerWavelength()
        {
            var device = await OLTSDevice.InstanceAsync(new EmulatedOLTS(), true, new NullLogger()).WaitAsync(TimeSpan.FromSeconds(10));
            const int engine = 1;

            var reference = await device.RunTwoJumperReferencing(engine, FiberType.SMF, TestDirections.Bidirectional).WaitAsync(TimeSpan.FromSeconds(10));
            // The test needs stored reference data for the engine, so the reference result is
            // stored before the test runs.
            device.SetReferenceData(reference, engine);
            var result = await device.RunOltsTest(engine, FiberType.SMF, TestDirections.Bidirectional).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(new long[] { 1310, 1550 }, result.LossMeasurements.Select(m => m.Wavelength).OrderBy(w => w));
            Assert.All(result.LossMeasurements, m =>
            {
                // Every loss in both directions must fall inside the emulator's published bounds.
                Assert.InRange(m.MainToRemoteLoss, EmulatedOLTS.MinLossMeasurement, EmulatedOLTS.MaxLossMeasurement);
                Assert.InRange(m.RemoteToMainLoss, EmulatedOLTS.MinLossMeasurement, EmulatedOLTS.MaxLossMeasurement);
            });
            Assert.True(result.LengthMeasurement.Length >= 0);
        }

        [Fact]
        public async Task LossTestWithoutReferencesIsRefused()
        {
            var device = await OLTSDevice.InstanceAsync(new EmulatedOLTS(), true, new NullLogger()).WaitAsync(TimeSpan.FromSeconds(10));
            // Engine 0 is cleared first, so the test cannot pick up reference data stored earlier
            // in the shared serializer.
            device.ClearReferenceData(0);

            await Assert.ThrowsAsync<InvalidReferenceException>(() => device.RunOltsTest(0, FiberType.MMF, TestDirections.Bidirectional));
        }
    }
}
