/*
 * Checks GeminiApp's start on the host through IsolatedScenario. The bundled limits must appear
 * exactly once, even after repeated starts, and every home button must open its activity and
 * return home. Each test has its own temporary data folder, and the seeding test starts the app
 * twice over the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gemini.Tests.Instrument;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>Gemini's start on the host to its home screen, and the screens its buttons open.</summary>
    [Collection("Gemini")]
    public class StartTests : IDisposable
    {
        private const string AtStart = "?activity Gemini.Activities.RogueSelectActivity";
        /// <summary>
        /// New per test; the seeding check relies on the second start finding the first start's
        /// data in this folder.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-start").FullName;

        public void Dispose()
        {
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        [Fact]
        public void StartsToHomeWithTheBundledLimitsSeededOnce()
        {
            // The expected names are read from assets/limits.json in the test's output folder.
            string[] limits = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "assets", "limits.json")))
                .Select(l => (string)l["name"]).ToArray();
            string[] toLimits = { AtStart, "home", "click Limits", "?activity Gemini.Activities.LimitListActivity" };

            // Two starts over the same data folder: a start that seeded again would list every
            // name twice, for example 10 rows for 5 bundled limits, and the comparison would fail.
            for (int start = 0; start < 2; start++)
            {
                string screen = Run("textView_LimitItem", toLimits)["screen"];
                // Because . does not match a newline, the greedy group takes everything between
                // the first and the last quote on one line.
                string[] listed = Regex.Matches(screen, "textView_LimitItem \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();
                // Both sides are sorted, so only the names and how often each occurs matter, not
                // the order of the list.
                Assert.Equal(limits.OrderBy(n => n), listed.OrderBy(n => n));
            }
        }

        [Fact]
        public void EachHomeButtonOpensItsScreen()
        {
            // Maps each button's text to the activity it must open. Results shares
            // ProjectListActivity with Projects, and About opens PreferenceActivity.
            var buttons = new Dictionary<string, string>
            {
                { "Projects", "ProjectListActivity" }, { "Results", "ProjectListActivity" }, { "Test Setups", "TestSetupListActivity" },
                { "Limits", "LimitListActivity" }, { "Manual Test", "ManualModeActivity" }, { "Remote Mode", "RemoteModeActivity" },
                { "Reference", "ReferencingActivity" }, { "Share Results", "ShareResultsActivity" }, { "Help", "HelpActivity" },
                { "About", "PreferenceActivity" }, { "Debug MPO", "DebugMPOSwitch" },
            };
            var commands = new List<string> { AtStart, "home" };
            // Each button is pressed from the home screen, its activity is checked for, and home
            // is pressed again, so every press starts from the same place.
            foreach (var button in buttons)
                commands.AddRange(new[] { "click " + button.Key, "?activity Gemini.Activities." + button.Value, "home" });

            // The run ends on the home screen after the last button's round trip.
            Assert.StartsWith(GeminiApp.Home, Run(GeminiApp.Home, commands.ToArray())["screen"]);
        }
    }
}
