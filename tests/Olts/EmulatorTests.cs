/*
 * Drives EmulatedOLTS through IOLTS: engines, a two-jumper reference, then a loss and length test
 * in both directions. The results are checked against the references that were taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Olts;
using Xunit;

namespace Gemini.Tests.Olts
{
    /// <summary>The in-process OLTS emulator runs a reference and a loss test through IOLTS.</summary>
    public class EmulatorTests
    {
        [Fact]
        public async Task EmulatedOltsTakesReferencesThenGivesLossAndLengthResults()
        {
            IOLTS olts = new EmulatedOLTS();
            var wavelengths = new List<int> { 1310, 1550 };
            var iors = new List<double> { 1.467, 1.468 };
            OLTSEngine engine = null;
            // The next lines use engine at once, so this relies on the emulator calling back
            // before GetEngines returns.
            olts.GetEngines(engines => engine = engines[0], e => throw e);

            var refs = new TaskCompletionSource<(Dictionary<string, PowerTestData>, Dictionary<string, LengthTestData>)>();
            olts.MeasureOltsTwoJumperReference(engine, TestDirections.Bidirectional, iors, wavelengths, OPMType.OpenAir,
                (loss, length) => refs.TrySetResult((loss, length)), e => refs.TrySetException(e));
            var (lossRefs, lengthRefs) = await refs.Task.WaitAsync(TimeSpan.FromSeconds(10));

            var results = new TaskCompletionSource<IList<object>>();
            await Task.Run(() => olts.PerformTests(engine, TestTypes.Olts | TestTypes.Length, TestDirections.Bidirectional, iors, wavelengths,
                OPMType.OpenAir, lossRefs, lengthRefs, null, null, r => results.TrySetResult(r), e => results.TrySetException(e)));
            var list = await results.Task.WaitAsync(TimeSpan.FromSeconds(10));

            var losses = list.OfType<LossTestData>().ToList();
            // 2 wavelengths × 2 directions = 4 loss results.
            Assert.Equal(4, losses.Count);
            Assert.All(losses, l =>
            {
                Assert.InRange(l.LossMeasurement, EmulatedOLTS.MinLossMeasurement, EmulatedOLTS.MaxLossMeasurement);
                // Each result's reference is the power stored under the key for its engine, OPM
                // type, direction and wavelength.
                Assert.Equal(lossRefs[GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, l.TestDirection, (int)l.Wavelength)].PowerMeasurement, l.Reference);
                // Measured power equals reference plus loss, to 9 decimal places.
                Assert.Equal(l.Reference + l.LossMeasurement, l.PowerMeasurement, 9);
            });
            // The length result comes after the loss results.
            var length = Assert.IsType<LengthTestData>(list.Last());
            Assert.Equal(lengthRefs.Values.Single().MeasuredLength, length.LengthReference);
            // 1550 is the last wavelength in the list.
            Assert.Equal(1550, length.Wavelength);
        }
    }
}
