/*
 * Maps a TestEnvironment to and from JSON, with camel-case member names set by JsonProperty
 * attributes. A null TestEnvironment passed to the constructor leaves every property at its
 * default rather than throwing. Any error Newtonsoft.Json reports while handling this object is
 * marked handled, so the surrounding serialization carries on.
 */
using Gemini.Sync;
using Gemini.Models;
using Gemini.Providers;
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json.Serialization;

namespace Gemini.Sync
{
    public class JsonTestEnvironment
    {
        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }
        [JsonProperty("moduleSerialNumber")]
        public string ModuleSerialNumber { get; set; }
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty(PropertyName = "calibrationDueDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CalibrationDueDate { get; set; }

        public JsonTestEnvironment() {
        }
        public JsonTestEnvironment(TestEnvironment testEnvironment)
        {
            //Lets not break syncup when testEnvironment is null!
            if (testEnvironment != null)
            {
                // A null operator name is sent as an empty string; the other fields are copied as
                // they are.
                OperatorName = testEnvironment.OperatorName ?? string.Empty;
                ModuleSerialNumber = testEnvironment.ModuleSerialNumber;
                AppVersion = testEnvironment.AppVersion;
                CalibrationDueDate = testEnvironment.CalibrationDueDate;
            }
        }

        public TestEnvironment ToTestEnvironment()
        {
            return new TestEnvironment()
            {
                AppVersion = AppVersion,
                OperatorName = OperatorName,
                ModuleSerialNumber = ModuleSerialNumber,
                CalibrationDueDate = CalibrationDueDate
            };
        }

		[OnError]
		internal void OnError(StreamingContext context, ErrorContext errorContext){
			// Marking the error handled makes Newtonsoft.Json skip the failing member and
			// continue, so an unparsable calibrationDueDate leaves CalibrationDueDate at its
			// default DateTime.
			errorContext.Handled = true;
		}
    }
}
