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
    /// Gemini's instrument jobs from its start on the host, with the instrument stand-in as its one bonded
    /// Bluetooth device, named by the carrier's serial number as a Rogue advertises itself.
    /// </summary>
    [Collection("Gemini")]
    public class InstrumentJobTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-instrument").FullName;
        private readonly string _carrier;
        private readonly string _serial;
        private readonly Newtonsoft.Json.Linq.JObject _link;

        public InstrumentJobTests(InstrumentProcess instrument)
        {
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            _serial = (string)instrument.Settings["serialNumber"];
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

        private string[] ScanAndPair(params string[] then)
        {
            return GeminiApp.ScanAndPair(_carrier, then);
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
        private static string[] FiberGroup(string fiberType, int setup, int inspectionSetup = 0)
        {
            return new[] { "click Projects", "?add_button", "click add_button", "?dialog_project_edit_name", "text dialog_project_edit_name P1", "click dialog_project_ok",
                "?textView_projectName \"P1\"", "click linearLayout_projectContainer", "?activity Gemini.Activities.FiberGroupListActivity", "click add_button", "?fiber_name",
                "text fiber_name FG1", "text end_fiber 2", "item fiber_type " + fiberType, "item olts_setup " + setup, "item efi_setup " + inspectionSetup, "click save_button" };
        }

        /// <summary>The one-jumper reference's steps, from the choice of its method to the engines' cards.</summary>
        private static readonly string[] ReferenceSteps =
        {
            "?referencing_type_btn_continue", "click Continue", "?referencingStepNext",
            // Three steps; Next is tapped again each few seconds, and while a step measures its dialog takes the tap.
            "click Next", "wait 3000", "click Next", "wait 3000", "click Next", "wait 3000", "click Next", "wait 3000", "click Next", "wait 3000", "click Next",
            "wait 3000", "click Next", "wait 3000", "click Next", "wait 3000", "click Next",
            "?referencingdonebtn", "click Done", "?referenceCompleteBtn", "click referenceCompleteBtn"
        };

        /// <summary>From the fiber group's Loss button, fiber 1 tested and then fiber 2, which the far unit moves to (the reference asked first when the unit has none), then the group's results.</summary>
        private static string[] Test(bool referenceFirst)
        {
            var commands = new List<string> { "?button_oltsTest", "click Loss", "?engine_1_port_number \"Fiber 1\"", "wait 3000" };
            if (referenceFirst)
            {
                commands.AddRange(new[] { "+click testBtn|No reference", "click OK" });
                commands.AddRange(ReferenceSteps);
                commands.Add("?engine_1_port_number \"Fiber 1\"");
            }
            // A tap before the engines are set is not taken; the test runs once the button turns to Cancel.
            commands.AddRange(new[] { "+click testBtn|cancelBtn", "wait 12000" });
            commands.AddRange(Results);
            commands.Add("?list_results");
            return commands.ToArray();
        }

        /// <summary>The fiber group's results, from Home's Results button.</summary>
        private static readonly string[] Results =
        {
            "home", "click Results", "?textView_projectName \"P1\"", "click linearLayout_projectContainer", "?button_testResult", "click button_testResult"
        };

        private string Loss(int wavelength)
        {
            return ((double)_link["lossDb"][wavelength.ToString()]).ToString("0.00");
        }

        private void AssertTheLinksLossIn(string screen, string fiberRow)
        {
            string row = screen.Split('\n').Single(l => l.Contains(fiberRow));
            Assert.Contains("| 1310 | " + ((double)_link["lossDb"]["1310"]).ToString("0.00") + " |", row);
            Assert.Contains("| 1550 | " + ((double)_link["lossDb"]["1550"]).ToString("0.00") + " |", row);
        }

        [Fact]
        public void ALossTestOnAFiberGroupStoresTheSimulatedLinksLoss()
        {
            var commands = new List<string>(ScanAndPair(FiberGroup("1", 1)));
            commands.AddRange(Test(true));
            string screen = Run("[1] 2 |", commands.ToArray())["screen"];
            AssertTheLinksLossIn(screen, "[0] 1 |");
            AssertTheLinksLossIn(screen, "[1] 2 |");
        }

        [Fact]
        public void AReferenceTakenFromHomeIsUsedByTheNextTest()
        {
            var commands = new List<string>(ScanAndPair("click Reference", "?engine_number \"Engine 2\"", "wait 500", "click engine_reference_button:1"));
            commands.AddRange(ReferenceSteps);
            commands.AddRange(FiberGroup("1", 1).Prepend("?" + GeminiApp.Home));
            commands.AddRange(new[] { "?button_oltsTest", "click Loss", "?engine_1_port_number \"Fiber 1\"", "wait 3000", "+click testBtn|cancelBtn",
                "?TextView \"" + Loss(1310) + "\"", "click card_result_inner:1" });

            string screen = Run("\ndialog", commands.ToArray())["screen"];
            string dialog = screen.Substring(screen.IndexOf("\ndialog"));
            Assert.Contains("TextView \"" + Loss(1310) + "\"", dialog);
            Assert.Contains("TextView \"" + Loss(1550) + "\"", dialog);
        }

        [Fact]
        public void ACertificationTestSetupIsRefusedAtTheBasicLicence()
        {
            // Fetch log shows the instrument's own log (its Foundation node's lines), however long the class's sessions made it.
            var commands = new List<string>(ScanAndPair("click About", "?preferences_license \"Basic\"", "?SerialNumber=" + _serial + ",",
                "click preferences_fetch_log_button", "?[FND] ", "home"));
            commands.AddRange(FiberGroup("3", 2));
            Assert.Contains("Your license does not allow certification test setups.", Run("Restricted", commands.ToArray())["screen"]);
        }
    
        [Fact]
        public void TheSupportEmailAttachesTheDatabaseFromTheAppsOwnStorage()
        {
            var commands = ScanAndPair("click About", "?SerialNumber=" + _serial + ",", "click preferences_fetch_log_button", "?[FND] ",
                "click preferences_support_email_button", "wait 3000");
            Assert.Contains(Path.Combine(_data, "cache", "TurboAppDiagnostics.zip"), Run("preferences_support_email_button", commands)["output"]);
            Assert.False(File.Exists(Path.Combine(_data, "sdcard", "Download", "TurboAppDiagnostics.zip")));
        }

        [Fact]
        public void AnImageInTheBluetoothReceiveFolderGivesAStoredInspectionResult()
        {
            string folder = Path.Combine(_data, "sdcard");
            using (var stop = new System.Threading.CancellationTokenSource())
            {
                // The probe's image pair, as it arrives (again and again) in the receive folder while the inspection screen watches it.
                var probe = System.Threading.Tasks.Task.Run(async () =>
                {
                    for (; !stop.IsCancellationRequested; await System.Threading.Tasks.Task.Delay(500))
                    {
                        Directory.CreateDirectory(folder);
                        File.WriteAllBytes(Path.Combine(folder, "EFI0001.JPG"), ProbeJpeg('1', 'P'));
                        File.WriteAllBytes(Path.Combine(folder, "EFI0001.GIF"), System.Text.Encoding.ASCII.GetBytes("GIF89a@\0\x30\0\0\0\0;"));
                    }
                });
                var commands = new List<string> { "?activity Gemini.Activities.RogueSelectActivity", "home" };
                commands.AddRange(FiberGroup("1", 0, 1));
                commands.AddRange(new[] { "?button_EFITest", "click Inspection", "?efi_texto_resultado [invisible]" });
                commands.AddRange(Results);

                string screen = Run("IEC 61300-3-35 PC-SM-RL-45", commands.ToArray())["screen"];
                stop.Cancel();
                probe.Wait();
                Assert.Contains("IEC 61300-3-35 PC-SM-RL-45", screen.Split('\n').Single(l => l.Contains("[0] 1 |")));
            }
        }

        /// <summary>A 64x48 JPEG whose header holds the probe's standard (byte 13) and verdict (byte 15).</summary>
        private static byte[] ProbeJpeg(char standard, char verdict)
        {
            byte[] app0 = { 0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, (byte)standard, 0, (byte)verdict, 0, 1, 0, 0 };
            byte[] frame = { 0xFF, 0xC0, 0x00, 0x11, 8, 0, 48, 0, 64, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1 };
            return new byte[] { 0xFF, 0xD8 }.Concat(app0).Concat(frame).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        }
    }
}
