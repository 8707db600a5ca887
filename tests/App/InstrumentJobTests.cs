using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>
    /// Gemini's instrument jobs (G9-G12) from its start on the host, with the instrument stand-in as its one bonded
    /// Bluetooth device, named by the carrier's serial number as a Rogue advertises itself.
    /// </summary>
    [Collection("Gemini")]
    public class InstrumentJobTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-instrument").FullName;
        private readonly string _carrier;
        private readonly Newtonsoft.Json.Linq.JObject _link;

        public InstrumentJobTests(InstrumentProcess instrument)
        {
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            _link = (Newtonsoft.Json.Linq.JObject)instrument.Settings["link"];
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        /// <summary>Device select opens at the start; the carrier's name scanned pairs it, and device select closes.</summary>
        private string[] ScanAndPair(params string[] then)
        {
            var commands = new List<string> { "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + _carrier, "?activity Gemini.Activities.LoginActivity", "home" };
            commands.AddRange(then);
            return commands.ToArray();
        }

        [Fact]
        public void ScanningTheCarrierPairsItKeepsItAndTheStatusShowsIt()
        {
            var paired = Run("connected_status_device \"" + _carrier + "\"", ScanAndPair());
            Assert.Contains("connected_status_device \"" + _carrier + "\"", paired["screen"]);
            Assert.Contains("toast: Connected to " + _carrier, paired["output"]);
            Assert.Contains(_carrier, File.ReadAllText(Path.Combine(_data, "shared_prefs", "preferences.json")));
        }
    
        /// <summary>A project P1 and in it a fiber group FG1 of two fibers of the given type with the n-th loss test setup listed.</summary>
        private static string[] FiberGroup(string fiberType, int setup)
        {
            return new[] { "click Projects", "?add_button", "click add_button", "?dialog_project_edit_name", "text dialog_project_edit_name P1", "click dialog_project_ok",
                "?textView_projectName \"P1\"", "click linearLayout_projectContainer", "?activity Gemini.Activities.FiberGroupListActivity", "click add_button", "?fiber_name",
                "text fiber_name FG1", "text end_fiber 2", "item fiber_type " + fiberType, "item olts_setup " + setup, "click save_button" };
        }

        /// <summary>From the fiber group's Loss button: the unit has no reference, so the one-jumper reference is taken first, then fiber 1 is tested.</summary>
        private static readonly string[] ReferenceAndTest =
        {
            "?button_oltsTest", "click Loss", "?engine_1_port_number \"Fiber 1\"", "click testBtn", "?No reference", "click OK",
            "?referencing_type_btn_continue", "click Continue", "?referencingStepNext", "click Next", "wait 8000", "click Next", "wait 8000", "click Next",
            "?referencingdonebtn", "click Done", "?referenceCompleteBtn", "click referenceCompleteBtn", "?engine_1_port_number \"Fiber 1\"", "click testBtn", "wait 3000"
        };

        [Fact]
        public void ALossTestOnAFiberGroupStoresTheSimulatedLinksLoss()
        {
            var commands = new List<string>(ScanAndPair(FiberGroup("1", 1)));
            commands.AddRange(ReferenceAndTest);
            commands.AddRange(new[] { "back", "?activity Gemini.Activities.FiberGroupListActivity", "click Results" });

            string screen = Run("list_results", commands.ToArray())["screen"];
            string row = screen.Split('\n').Single(l => l.Contains("[0] 1 |"));
            Assert.Contains("| 1310 | " + ((double)_link["lossDb"]["1310"]).ToString("0.00") + " |", row);
            Assert.Contains("| 1550 | " + ((double)_link["lossDb"]["1550"]).ToString("0.00") + " |", row);
        }

        [Fact]
        public void ACertificationTestSetupIsRefusedAtTheBasicLicence()
        {
            var commands = new List<string>(ScanAndPair("click About", "?preferences_license \"Basic\"", "home"));
            commands.AddRange(FiberGroup("3", 2));
            Assert.Contains("Your license does not allow certification test setups.", Run("Restricted", commands.ToArray())["screen"]);
        }
    }
}
