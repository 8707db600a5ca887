/*
 * Mirrors a LossMeasurement for JSON sync. The constructor copies a model's wavelength, timestamp,
 * both directional losses and time zone, and ToLossMeasurement rebuilds the model, putting -1 in
 * place of a missing loss in either direction. ToString gives a tab-indented line for nested log
 * output.
 */
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonLossMeasurement
    {
        public long wavelength { get; set; }
        public long timestamp { get; set; }
        public double? mainToRemoteLoss { get; set; }
        public double? remoteToMainLoss { get; set; }
        public string timeZone { get; set;}

        public JsonLossMeasurement()
        {
        }
        public JsonLossMeasurement(LossMeasurement lossMeasurement)
        {
            wavelength = lossMeasurement.Wavelength;
            timestamp = lossMeasurement.Timestamp;
            mainToRemoteLoss = lossMeasurement.MainToRemoteLoss;
            remoteToMainLoss = lossMeasurement.RemoteToMainLoss;
            timeZone = lossMeasurement.Timezone;
        }

        public LossMeasurement ToLossMeasurement()
        {
            // A loss absent from the JSON reaches the model as -1, so mainToRemoteLoss null and
            // remoteToMainLoss 0.3 give LossMeasurement(wavelength, -1, 0.3).
            var mainToRemote = mainToRemoteLoss.HasValue ? mainToRemoteLoss.Value : -1;
            var remoteToMain = remoteToMainLoss.HasValue ? remoteToMainLoss.Value : -1;
            return new LossMeasurement(wavelength, mainToRemote, remoteToMain)
            {
                Timestamp = timestamp,
                Timezone = timeZone
            };
        }

        /// <summary>
        /// A missing loss prints as empty text because Nullable&lt;double&gt;.ToString returns an
        /// empty string when it has no value.
        /// </summary>
        public override string ToString()
        {
            return string
                .Format("\t\t\t{0} maintToRemoteLoss:{1} remoteToMainLoss:{2} timeStamp:{3}  timeZone:{4} wavelength: {5}",
                    GetType(),
                    mainToRemoteLoss.ToString() ?? string.Empty,
                    remoteToMainLoss.ToString() ?? string.Empty,
                    timestamp,
                    timeZone ?? string.Empty,
                    wavelength
                );
        }
    }
}
