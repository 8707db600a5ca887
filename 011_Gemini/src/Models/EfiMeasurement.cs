using Gemini.Models.Constants;
using Gemini.Providers;
using Gemini.Shared;
using Newtonsoft.Json;
using System;

namespace Gemini.Models
{
    /// <summary>
    /// One end-face inspection: image file names, a pass flag of P, F or N, the rule id, and when
    /// and in which timezone it was taken.
    /// </summary>
    public class EfiMeasurement
    {
        public const char PASSED = 'P';
        public const char FAILED = 'F';
        public const char NONE = 'N';

        public string MainJpeg { get; set; }
        public string GifOverlay { get; set; }
        public char Passed { get; set; }
        public string Rule { get; set; }
        public long Timestamp { get; set; }
        public string Timezone { get; set; }

        public EfiMeasurement(string mainImageFile, string overlayFile, char passed, string rule, ITimezoneService timezoneService)
        {
            MainJpeg = mainImageFile;
            GifOverlay = overlayFile;
            Passed = passed;
            Rule = rule;
            // Construction always stamps the current time and local timezone, including when built
            // by Json.NET, so deserialized values for Timestamp and Timezone only survive if their
            // setters run afterwards.
            Timestamp = Providers.Timestamp.CurrentTimestamp();
            Timezone = timezoneService.GetLocalTimezone();
        }

        /// <summary>
        /// Json.NET uses this overload; the timezone service comes from the service locator, which
        /// must be set up before deserializing.
        /// </summary>
        [JsonConstructor]
        public EfiMeasurement(string mainImageFile, string overlayFile, char passed, string rule) :
            this(mainImageFile, overlayFile, passed, rule, CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>())
        { }

        public EfiStandard GetRule()
        {
            return EfiStandard.ForId(Rule);
        }

        /// <summary>
        /// Returns whether this is both a valid JPG and valid GIF filenames.
        /// </summary>
        /// <returns></returns>
        public bool HasFilename()
        {
            return !String.IsNullOrEmpty(MainJpeg) && !String.IsNullOrEmpty(GifOverlay);
        }

        /// <summary>
        /// Returns whether or not the EFI test resulted in a failure.
        /// </summary>
        /// <returns></returns>
        public bool HasFailed()
        {
            // N, no result, is not a failure; only F counts.
            return Passed == FAILED;
        }

        /// <summary>
        /// Merges the results of an EIS EFI test and a Galaxy EFI test.
        /// </summary>
        /// <param name="geminiEfiMeasurement">An EIS EFI test.</param>
        /// <param name="galaxyEfiMeasurement">A Galaxy EFI test.</param>
        /// <returns>The latest EFI test.</returns>
        public static EfiMeasurement Merge(EfiMeasurement geminiEfiMeasurement, EfiMeasurement galaxyEfiMeasurement)
        {
            // Returns whichever is newer; with equal timestamps the EIS measurement wins, and with
            // both null the result is null.
            if (geminiEfiMeasurement == null)
            {
                return galaxyEfiMeasurement;
            }

            if (galaxyEfiMeasurement != null && geminiEfiMeasurement.Timestamp < galaxyEfiMeasurement.Timestamp)
            {
                return galaxyEfiMeasurement;
            }

            return geminiEfiMeasurement;
        }
    }
}
