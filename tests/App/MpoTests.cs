using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>The instrument stand-in with a 12-channel MPO switch joined, its far unit following the switch.</summary>
    public sealed class MpoInstrumentProcess : InstrumentProcess
    {
        /// <summary>
        /// The twelve-fiber group and the "Channel: 12" check in the debug loop both rely on this
        /// count of 12.
        /// </summary>
        public MpoInstrumentProcess() : base(12)
        {
        }
    }

    /// <summary>
    /// MPO links, through the instrument's MPO switch: the test of an MPO fiber group and the debug loop, each after a
    /// one-cord MPO reference.
    /// </summary>
    [Collection("Gemini")]
    public class MpoTests : IClassFixture<MpoInstrumentProcess>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every session starts on an empty data
        /// folder, which Dispose deletes.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-mpo").FullName;
        private readonly MpoInstrumentProcess _instrument;
        private readonly string _carrier;

        public MpoTests(MpoInstrumentProcess instrument)
        {
            _instrument = instrument;
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        /// <summary>The one-cord MPO reference's step, from the choice of its method: the twelve channels are measured at once.</summary>
        private static readonly string[] MpoReference =
        {
            "?referencingTestMethod", "item referencingTestMethod 4", "item referencingFiberType 3", "click Continue", "?referencingStepNext", "click Next",
            "wait 20000", "?referencingdonebtn", "click Done", "?referenceCompleteBtn", "click referenceCompleteBtn"
        };

        /// <summary>
        /// The expected loss is formatted to two decimals, as the result rows show it; a setting of
        /// 0.5 gives "0.50".
        /// </summary>
        private string Loss(int wavelength)
        {
            return ((double)_instrument.Settings["link"]["lossDb"][wavelength.ToString()]).ToString("0.00");
        }

        [Fact]
        public void AnMpoFiberGroupsTestStoresEachFibersLoss()
        {
            var commands = new List<string>(GeminiApp.ScanAndPair(_carrier,
                // A multimode one-cord MPO loss setup, and a fiber group of twelve MPO fibers using it.
                "click Test Setups", "?button_add", "click button_add", "?txtFiberName", "text txtFiberName MPO1", "item cboFiberMode 1", "click btnNext", "?testMethod",
                "item direction 1", "item testMethod 4", "click runLossTestCheckBox", "click btnSave", "?Use value", "click Use value", "home",
                "click Projects", "?add_button", "click add_button", "?dialog_project_edit_name", "text dialog_project_edit_name P1", "click dialog_project_ok",
                "?textView_projectName \"P1\"", "click linearLayout_projectContainer", "?activity Gemini.Activities.FiberGroupListActivity", "click add_button", "?fiber_name",
                "text fiber_name M1", "item fiber_type 3", "click mpo_enabled", "item olts_setup 1", "click save_button",
                "?button_oltsTest", "click Loss", "?mpo_test_controls", "wait 2000", "click testBtn", "?No reference", "click OK"));
            commands.AddRange(MpoReference);
            // The 25 s wait leaves time for the twelve channels to be tested before Finish is
            // awaited; back then returns to the fiber group's results button.
            commands.AddRange(new[] { "?mpo_test_controls", "wait 2000", "click testBtn", "wait 25000", "?finishBtn", "back", "?button_testResult", "click button_testResult" });

            // The session waits for the row of fiber 12, listed at index 11, so all rows are on
            // the screen before the checks run.
            string screen = IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands.ToArray(), "[11] 12 |")["screen"];
            // One wavelength is checked on the last fiber and the other on the first, which covers
            // both ends of the channel range.
            Assert.Contains("| 850 | " + Loss(850) + " |", screen.Split('\n').Single(l => l.Contains("[11] 12 |")));
            Assert.Contains("| 1300 | " + Loss(1300) + " |", screen.Split('\n').Single(l => l.Contains("[0] 1 |")));
        }

        [Fact]
        public void TheDebugLoopTestsEachChannelAndStops()
        {
            string[] commands = GeminiApp.ScanAndPair(_carrier, new[] { "click Reference", "?engine_number \"Engine 1\"", "wait 500", "click engine_reference_button:0" }
                .Concat(MpoReference).Concat(new[] { "home", "click Debug MPO", "?debug_mpo_start_stop_button", "text debug_mpo_loop_count 1", "click debug_mpo_start_stop_button",
                "wait 20000", "?Trying to set remote channel to 1", "wait 3000",
                // A second run of five loops, once the first has ended (it waits for the unlink, then a second), stopped while it tests.
                "text debug_mpo_loop_count 5", "click debug_mpo_start_stop_button", "wait 5000", "click debug_mpo_start_stop_button" }).ToArray());
            // "Operation was cancelled" only appears after the second run is stopped, so the
            // screen also holds the first run's channel lines.
            string screen = IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, "Operation was cancelled")["screen"];

            double loss850 = (double)_instrument.Settings["link"]["lossDb"]["850"];
            Assert.Contains("Channel: 12 Length: ", screen);
            // This value is formatted with the invariant culture and no fixed decimals, unlike
            // Loss.
            Assert.Contains("Wavelength: 850 M-R: " + loss850.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ", screen);
            Assert.Contains("Operation was cancelled", screen);
        }

        [Fact]
        public void TheRemoteMpoFarEndLoadsTheRightPortsEngineOnce()
        {
            string[] commands = GeminiApp.ScanAndPair(_carrier, "click Remote Mode", "?sm_engine_toggle", "wait 3000", "click ManualModeSwitch",
                "?rightportbutton \"SM\" [checked]", "wait 8000");
            // The view model writes each engine load to the console.
            var console = new StringWriter();
            TextWriter standard = Console.Out;
            // The console is redirected around the session and restored in finally, even when the
            // session throws.
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, "engineselected");
            }
            finally
            {
                Console.SetOut(standard);
            }
            // Single requires the engine load line exactly once, even after the 8 s wait that
            // follows the toggle to the right port.
            Assert.Single(console.ToString().Split('\n').Where(l => l.Contains("Started MPO Device in Remote AT Mode")));
        }
    }
}
