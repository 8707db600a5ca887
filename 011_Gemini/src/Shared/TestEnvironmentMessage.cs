using Gemini.Models;
using Newtonsoft.Json;

namespace Gemini.Shared
{
    /// <summary>
    /// Set of data for the test environment so that it can be recorded with the PDF report when there
    /// is no AeroServer delineating the tests.
    /// </summary>
    public class TestEnvironmentMessage
    {
        /// <summary>
        /// Gets the serial number of the probe.
        /// </summary>
        [JsonProperty("j0")]
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the calibration due date of the probe.
        /// </summary>
        [JsonProperty("j1")]
        public string CalibrationDate { get; private set; }

        /// <summary>
        /// Gets the name of the operator performing the test.
        /// </summary>
        [JsonProperty("j2")]
        public string OperatorName { get; private set; }

        /// <summary>
        /// Gets the version of the app used to run the test.
        /// </summary>
        [JsonProperty("j3")]
        public string AppVersion { get; private set; }
        
        /// <summary>
        /// Needed for JSON deserialization, since every setter is private.
        /// </summary>
        public TestEnvironmentMessage() { }


        public TestEnvironmentMessage(TestEnvironment testEnvironment)
        {
            // Null serial number and app version are turned into empty strings, so the serialized
            // message never holds null for them.
            SerialNumber = testEnvironment.ModuleSerialNumber ?? string.Empty;
            // Date written as six digits with a two-digit year; for example, 5 March 2025 becomes
            // "250305".
            CalibrationDate = testEnvironment.CalibrationDueDate.ToString("yyMMdd");
            // The operator name is always sent empty, whatever the test environment holds.
            OperatorName = string.Empty;
            AppVersion = testEnvironment.AppVersion ?? string.Empty;
        }
    }
}
