/*
 * Captures who ran a test and on which module: the operator, serial number, app version and
 * calibration due date. FromMessage builds one from a TestEnvironmentMessage. It returns null when
 * none of the three text fields carries a value.
 */
using System;
using System.Globalization;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.Models
{
    public class TestEnvironment
    {
        public string OperatorName { get; set; }
        public string ModuleSerialNumber { get; set; }
        public string AppVersion { get; set; }
        public DateTime CalibrationDueDate { get; set; }

        public static TestEnvironment FromMessage(TestEnvironmentMessage message)
        {
            var te = new TestEnvironment
            {
                AppVersion = message.AppVersion,
                ModuleSerialNumber = message.SerialNumber,
                OperatorName = message.OperatorName,
            };
            try
            {
                // Expects six digits, two each for year, month and day. A missing or malformed
                // value leaves CalibrationDueDate at DateTime.MinValue instead of failing the
                // whole conversion.
                te.CalibrationDueDate = DateTime.ParseExact(message.CalibrationDate, "yyMMdd", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // ignored
            }
            return te.IsValid() ? te : null;
        }

        public bool IsValid()
        {
            // The calibration date plays no part here, and any one non-blank text field is enough.
            return !string.IsNullOrWhiteSpace(OperatorName) || !string.IsNullOrWhiteSpace(ModuleSerialNumber) || !string.IsNullOrWhiteSpace(AppVersion);
        }
    }
}
