/*
 * Drives the Gemini app through scripted steps with IsolatedScenario, using a fresh data folder
 * and no sign-in, and checks what it printed ("output") and what was on screen at the end
 * ("screen"). Each test builds a command script that can begin with the shared project-creation
 * steps, then calls Run with text to wait for, then asserts on the two strings. Because the tests
 * share the "Gemini" collection, xUnit runs them one at a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gemini.Tests.Instrument;
using Xunit;

namespace Gemini.Tests.App
{
    /// <summary>Gemini's projects, fiber groups, test setups and limits on their screens, not signed in (the default database).</summary>
    [Collection("Gemini")]
    public class DataJobTests : IDisposable
    {
        /// <summary>
        /// Every script opens with this step, so each run starts from the same activity.
        /// </summary>
        private const string AtStart = "?activity Gemini.Activities.RogueSelectActivity";
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own empty
        /// data folder; Dispose then deletes it and everything in it.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("gemini-data").FullName;

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        /// <summary>
        /// Passes the app type, the name of its Session member, this test's data folder, the script
        /// and the text to wait for; the returned map's "output" and "screen" entries are what the
        /// assertions read.
        /// </summary>
        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(GeminiApp), nameof(GeminiApp.Session), _data, commands, waitFor);
        }

        /// <summary>
        /// Shared opening steps that leave one project, "Campus", on the list. Tests copy it into a
        /// new list before adding steps, so this array is never modified.
        /// </summary>
        private static readonly string[] ToNewProject =
        {
            AtStart, "home", "click Projects", "?activity Gemini.Activities.ProjectListActivity",
            "click add_button", "?dialog_project_edit_name", "text dialog_project_edit_name Campus", "click OK", "?\"Campus\"",
        };

        [Fact]
        public void AProjectIsCreatedRenamedAndDeleted()
        {
            // Pressing OK with no name must raise the toast and keep the dialog open, so back
            // closes it. Campus is then renamed Campus East, Annex is added and Campus East is
            // deleted.
            var commands = new List<string>(ToNewProject)
            {
                "click add_button", "?dialog_project_edit_name", "click OK", "?dialog_project_edit_name", "back",
                "click editActionView", "?Edit Project", "text dialog_project_edit_name Campus East", "click OK", "?\"Campus East\"",
                "click add_button", "?dialog_project_edit_name", "text dialog_project_edit_name Annex", "click OK", "?\"Annex\"",
                "click deleteActionView", "?cancel_or_confirm_dialog_message \"Campus East\"", "click OK", "wait 1000",
            };
            Dictionary<string, string> run = Run("activity Gemini.Activities.ProjectListActivity", commands.ToArray());

            Assert.Contains("toast: Please enter a name.", run["output"]);
            Assert.Contains("toast: Project updated", run["output"]);
            Assert.DoesNotContain("\"Campus East\"", run["screen"]);
            // Exactly one project name should remain, Annex, since Campus became Campus East and
            // was then deleted.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run["screen"], "textView_projectName"));
        }

        [Fact]
        public void AFiberGroupIsCreatedAndDuplicatedAndACertificationSetupIsRefused()
        {
            // Riser is saved with the first test setup. Backbone with the second setup is refused
            // with the licence message and cancelled. A copy of Riser is then made from the test
            // screen and saved despite the warning.
            var commands = new List<string>(ToNewProject)
            {
                "click linearLayout_projectContainer", "?activity Gemini.Activities.FiberGroupListActivity",
                "click add_button", "?fiber_name", "text fiber_name Riser", "item olts_setup 1", "click save_button", "?\"Riser\"",
                "click add_button", "?fiber_name", "text fiber_name Backbone", "item fiber_type 6", "item olts_setup 2", "click save_button",
                "?Your license does not allow certification test setups", "click OK", "click cancel_button",
                "click button_oltsTest", "?activity Gemini.Activities.TestActivity", "menu action_create_fiber_group",
                "?\"Riser (copy)\"", "click save_button", "?Save anyway", "click Save anyway", "back",
                "?activity Gemini.Activities.FiberGroupListActivity",
            };
            Dictionary<string, string> run = Run("\"Riser (copy)\"", commands.ToArray());

            Assert.Contains("textView_fiberGroupName \"Riser\"", run["screen"]);
            // The refused group was never saved, so only Riser and its copy should be listed.
            Assert.DoesNotContain("\"Backbone\"", run["screen"]);
        }

        [Fact]
        public void TheMiddleGroupOfThreeShowsPreviousAndNextInTheChosenSort()
        {
            var commands = new List<string>(ToNewProject) { "click linearLayout_projectContainer", "?activity Gemini.Activities.FiberGroupListActivity" };
            // The three groups are created in alphabetical order, so the Z-to-A sort visibly
            // reverses them.
            foreach (string name in new[] { "Alpha", "Bravo", "Charlie" })
                commands.AddRange(new[] { "click add_button", "?fiber_name", "text fiber_name " + name, "item olts_setup 1", "click save_button", "?\"" + name + "\"" });
            // Under Z to A the first group opened is Charlie. Next goes to Bravo, which as the
            // middle group shows both the previous and next buttons, and next again reaches Alpha,
            // the text the run waits for.
            commands.AddRange(new[]
            {
                "menu SortMenu", "?Name, Z to A", "click Name, Z to A", "click button_save", "wait 1000", "click button_oltsTest:0",
                "?fiber_group_text \"Charlie\"", "?ImageButton next_fiber_group_button\n", "click next_fiber_group_button", "?fiber_group_text \"Bravo\"",
                "?ImageButton previous_fiber_group_button\n", "?ImageButton next_fiber_group_button\n", "click next_fiber_group_button",
            });
            Dictionary<string, string> run = Run("fiber_group_text \"Alpha\"", commands.ToArray());

            Assert.Contains("fiber_group_text \"Alpha\"", run["screen"]);
        }

        [Fact]
        public void ALimitIsCreatedAndArchived()
        {
            // The limit gets a 500 m maximum length and a 2.5 dB budget in the o2 wavelength
            // field; its details must then read "Total loss: 1310 | 2.5".
            string[] commands =
            {
                AtStart, "home", "click Limits", "?activity Gemini.Activities.LimitListActivity", "click add_button",
                "?activity Gemini.Fragments.DialogFragments.CreateLimitDialogFragment", "text limit_properties_name Lab limit",
                "text limit_properties_max_length 500", "text limit_properties_lossbudget_o2wavelength 2.5", "click button_save",
                "?textView_LimitItem \"Lab limit\"", "click linearLayout_LimitContainer:5", "?Total loss: 1310 | 2.5", "back",
                "?activity Gemini.Activities.LimitListActivity", "+click deleteActionView:5|cancel_or_confirm_dialog_confirm_button",
                "click OK", "wait 1000",
            };
            Dictionary<string, string> run = Run("textView_LimitItem", commands);

            Assert.Contains("toast: Lab limit deleted", run["output"]);
            Assert.DoesNotContain("\"Lab limit\"", run["screen"]);
        }

        [Fact]
        public void ATestSetupIsCreatedShownAndDeleted()
        {
            // Saving a loss setup (type 0) without a limit asks for confirmation; after Yes, its
            // details show the description and the Loss mode before it is deleted.
            string[] commands =
            {
                AtStart, "home", "click Test Setups", "?activity Gemini.Activities.TestSetupListActivity", "click button_add",
                "?txtFiberName", "text txtFiberName Lab setup", "item cboTestType 0", "click btnNext", "?description",
                "text description Patch panel", "click btnSave", "?No limit is selected", "click Yes", "?\"Lab setup\"",
                "click linearLayout_TestSetupContainer:4", "?test_setup_details_description \"Patch panel\"", "?test_mode \"Loss\"", "back",
                "?activity Gemini.Activities.TestSetupListActivity", "click deleteActionView:4", "?cancel_or_confirm_dialog_message \"Lab setup\"",
                "click OK", "wait 1000",
            };
            Dictionary<string, string> run = Run("textView_testSetupName", commands);

            Assert.Contains("toast: Lab setup created", run["output"]);
            Assert.Contains("toast: Lab setup deleted", run["output"]);
            Assert.DoesNotContain("\"Lab setup\"", run["screen"]);
        }

        [Fact]
        public void ACertificationSetupKeepsTheTestMethodChosenForIt()
        {
            // A certification setup (type 1) with the second test method chosen must show "Two
            // cords" on its details screen.
            string[] commands =
            {
                AtStart, "home", "click Test Setups", "?activity Gemini.Activities.TestSetupListActivity", "click button_add",
                "?txtFiberName", "text txtFiberName Cert setup", "item cboTestType 1", "click btnNext", "?Cert_TestMethodSpinner",
                "item Cert_TestMethodSpinner 1", "click btnSave", "?\"Cert setup\"", "click linearLayout_TestSetupContainer:4",
            };
            Assert.Contains("test_setup_details_test_method \"Two cords\"", Run("test_setup_details_test_method", commands)["screen"]);
        }
    }
}
