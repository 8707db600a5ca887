using System;
using System.IO;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>The instrument stand-in with a 12-channel MPO switch joined, its far unit following the switch.</summary>
    public sealed class MpoInstrumentProcess : InstrumentProcess
    {
        public MpoInstrumentProcess() : base(12)
        {
        }
    }

    /// <summary>G21: the debug MPO loop, after a one-cord MPO reference, tests every channel and stops when asked.</summary>
    [Collection("Gemini")]
    public class DebugMpoTests : IClassFixture<MpoInstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-mpo").FullName;
        private readonly MpoInstrumentProcess _instrument;
        private readonly string _carrier;

        public DebugMpoTests(MpoInstrumentProcess instrument)
        {
            _instrument = instrument;
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        [Fact]
        public void TheLoopTestsEachChannelOfTheMpoLinkAndStops()
        {
            string[] commands =
            {
                "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + _carrier, "?activity Gemini.Activities.LoginActivity", "home",
                // A one-cord MPO reference of engine 1 (multimode), its twelve channels measured in one step.
                "click Reference", "?engine_number \"Engine 1\"", "wait 500", "click engine_reference_button:0", "?referencingTestMethod",
                "item referencingTestMethod 4", "item referencingFiberType 3", "click Continue", "?referencingStepNext", "click Next",
                "wait 20000", "?referencingdonebtn", "click Done", "?referenceCompleteBtn", "click referenceCompleteBtn", "home",
                "click Debug MPO", "?debug_mpo_start_stop_button", "text debug_mpo_loop_count 1", "click debug_mpo_start_stop_button",
                "wait 20000", "?Trying to set remote channel to 1",
                // A second run of five loops, stopped while it tests.
                "text debug_mpo_loop_count 5", "click debug_mpo_start_stop_button", "wait 5000", "click debug_mpo_start_stop_button"
            };
            string screen = IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, "Operation was cancelled")["screen"];

            double loss850 = (double)_instrument.Settings["link"]["lossDb"]["850"];
            Assert.Contains("Channel: 12 Length: ", screen);
            Assert.Contains("Wavelength: 850 M-R: " + loss850.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ", screen);
            Assert.Contains("Operation was cancelled", screen);
        }
    }
}
