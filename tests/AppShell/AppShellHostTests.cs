/*
 * Drives the example app as a user would, one app start per Run call. Run hands this assembly, the
 * test's data folder, the commands and a final wait text to IsolatedScenario.Run, which invokes
 * the static Session inside a fresh load context. Session starts the host, waits for the home
 * page, then either executes each command or waits on it, and captures the screen and printed
 * output. Since every Run is a separate start, the only state carried from one Run to the next in
 * a test is what the app left in the data folder, such as a settings file or a chosen log level.
 * Dispose removes that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using Gemini.Tests.Cloud;
using Gemini.Tests.Instrument;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's example start on the Android host, used by typed commands as a person would. Each start
    /// runs in a load context of its own, as each start of the app runs in a process of its own.
    /// </summary>
    [Collection("AppShell")]
    public class AppShellHostTests : IClassFixture<MitetoFixture>, IDisposable
    {
        /// <summary>
        /// Each test gets a new temporary folder, because xUnit creates a new instance of the class
        /// for every test.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("appshell-host").FullName;
        private readonly MitetoFixture _miteto;

        /// <summary>
        /// The fixture is created once and shared by all tests of the class.
        /// </summary>
        public AppShellHostTests(MitetoFixture miteto)
        {
            _miteto = miteto;
        }

        public void Dispose()
        {
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        /// <summary>Starts the example on the data folder, runs the commands and returns the screen ("screen") and what the host printed ("output").</summary>
        public static Dictionary<string, string> Session(string data, string[] commands, string waitFor)
        {
            // TextWriter.Synchronized wraps this writer so the app's threads can print to it at
            // the same time.
            var output = new StringWriter();
            // The host is disposed only after the result dictionary is built, so the screen and
            // output are read while the app is still running.
            using (Host host = Host.Start(typeof(AppShellApp.MainActivity).Assembly, data, TextWriter.Synchronized(output)))
            {
                // Every command list starts from the home page, because Session waits for it
                // before running any command.
                host.WaitFor("AppShell2HomePage");
                foreach (string command in commands)
                {
                    // A command beginning with "?" waits for the rest of its text instead of being
                    // executed. For example, "?LoginPage" waits for "LoginPage" to appear.
                    if (command.StartsWith("?"))
                        host.WaitFor(command.Substring(1));
                    else
                        host.Execute(command);
                }
                // The final wait makes sure the screen captured next is the one the test asserts
                // on.
                host.WaitFor(waitFor);
                return new Dictionary<string, string> { { "screen", host.Screen() }, { "output", output.ToString() } };
            }
        }

        /// <summary>
        /// Session is found by name through reflection, so it must stay public and static and take
        /// exactly (data, commands, waitFor) in that order.
        /// </summary>
        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(AppShellHostTests), nameof(Session), _data, commands, waitFor);
        }

        [Fact]
        public void StartsToTheHomePageWithItsTilesAndDrawer()
        {
            string home = Run("AppShell2HomePage")["screen"];
            foreach (string tile in new[] { "\"Projects\"", "\"Test setups\"", "\"Limits\"", "\"Settings\"", "Quick Apps" })
                Assert.Contains(tile, home);

            // This is a second, separate start on the same data folder that opens the drawer from
            // the home page.
            string drawer = Run("AppShell2DrawerPage", "click drawer")["screen"];
            Assert.Contains("AppShell2DrawerPage", drawer);
            Assert.Contains("\"Sign in\"", drawer);
        }

        [Fact]
        public void SignsInAgainstMitetoAndAWrongPasswordStaysOnTheLoginPage()
        {
            // The setting is written into the data folder before any start, so every start in this
            // test reads the fixture server's address.
            new FileSettings(Path.Combine(_data, "shared_prefs", "settings.json")).AddOrUpdateValue("MitetoBaseUrl", _miteto.Server.BaseUrl);
            // The "?LoginPage" entry holds off typing until the login page is shown.
            string[] signIn = { "click drawer", "click Sign in", "?LoginPage", "text mitetoUserName " + MitetoFixture.Email };

            // The run ends once "toast:" is seen. The output then has to hold the error toast, and
            // the screen must still be the login page.
            var wrong = Run("toast:", signIn[0], signIn[1], signIn[2], signIn[3], "text mitetoPassword not-the-password", "click btnSignIn", "wait 1000");
            Assert.Contains("toast: Invalid email or password.", wrong["output"]);
            Assert.Contains("LoginPage", wrong["screen"]);

            // This is a new start, so the same sign-in steps run again with the right password.
            var right = Run("\"Acme Fiber\"", signIn[0], signIn[1], signIn[2], signIn[3], "text mitetoPassword " + MitetoFixture.Password, "click btnSignIn");
            Assert.Contains("OrganizationPage", right["screen"]);
            Assert.Contains("\"North Networks\"", right["screen"]);
        }

        [Fact]
        public void ChangingTheMitetoAddressSignedInNamesTheNewAddress()
        {
            new FileSettings(Path.Combine(_data, "shared_prefs", "settings.json")).AddOrUpdateValue("MitetoBaseUrl", _miteto.Server.BaseUrl);

            // The run signs in, takes the first list item, opens About from Settings and picks the
            // second Picker item. It ends when the confirmation text appears.
            var changed = Run("Continue?", "click drawer", "click Sign in", "?LoginPage", "text mitetoUserName " + MitetoFixture.Email, "text mitetoPassword " + MitetoFixture.Password,
                "click btnSignIn", "?\"Acme Fiber\"", "item ListView 0", "click Done", "?AppShell2HomePage", "click Settings", "?About this app", "click About this app...", "?Miteto address",
                "menu 0", "menu 0", "menu 0", "menu 0", "menu 0", "menu 0", "?Picker", "item Picker 1");
            Assert.Contains("Continue?https://app-dev.example\"", changed["screen"]);
        }

        [Fact]
        public void TheLogLevelChosenInSettingsIsKept()
        {
            // These are the shared steps that open the Logging settings page. Each Run below is
            // its own start.
            string[] logging = { "click Settings", "?SettingsPage2", "menu 0", "menu 0", "menu 0", "menu 0", "menu 0", "click Logging", "?LevelPicker" };
            // On the first start nothing has been chosen yet, and the picker shows "Info".
            Assert.Contains("#LevelPicker \"Info\"", Run("#LevelPicker \"Info\"", logging)["screen"]);

            // The second start picks item 3 from LevelPicker, and the picker then shows "Warning".
            Assert.Contains("LoggingSettingsPage", Run("#LevelPicker \"Warning\"", logging.Append("item LevelPicker 3").ToArray())["screen"]);

            // The third start makes no choice and still shows "Warning", so the level was saved in
            // the data folder.
            Assert.Contains("#LevelPicker \"Warning\"", Run("#LevelPicker \"Warning\"", logging)["screen"]);
        }

        [Fact]
        public void CancelOnAProjectDeleteKeepsItAndYesRemovesIt()
        {
            // "dump" prints the screen to the output after Cancel, which is how the label can be
            // checked later. The second Delete, answered with Yes, ends with an empty list.
            var deleted = Run("#ListView [0 rows]", "click Projects", "?ProjectListPage", "menu 1", "?ProjectCreateEditPage", "text Entry Alpha", "click Save", "?#labelName \"Alpha\"",
                "menu 0/Delete", "?Cancel", "click Cancel", "wait 1000", "dump", "menu 0/Delete", "?Yes", "click Yes");
            // The label was in the dump, so Cancel kept the project.
            Assert.Contains("Label #labelName \"Alpha\"", deleted["output"]);
            Assert.Contains("#ListView [0 rows]", deleted["screen"]);
        }

        [Fact]
        public void ATestSetupCreatedThroughBothStepsIsListed()
        {
            // Entering a name and clicking Next leads to the second page, and Save returns to the
            // list, where the run waits for one row.
            var listed = Run("[1 rows]", "click Test setups", "?TestSetupsListPage", "menu 1", "?Loss (OLTS)", "text Entry Tier 1", "click Next", "?TestSetupsCreateSecondPage", "click Save");
            Assert.Contains("TestSetupsListPage", listed["screen"]);
            Assert.Contains("Label \"Tier 1\"", listed["screen"]);
        }
    }
}
