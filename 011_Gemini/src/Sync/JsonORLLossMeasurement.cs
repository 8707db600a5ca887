/*
 * Mirrors an ORLLossMeasurement for JSON sync with the same shape as the plain loss measurement:
 * wavelength, timestamp, one ORL value per direction and a time zone. Conversion back to the model
 * maps a missing ORL value in either direction to -1.
 */
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonORLLossMeasurement
    {
        public long wavelength { get; set; }
        public long timestamp { get; set; }
        public double? mainToRemoteORLLoss { get;set;}
        public double? remoteToMainORLLoss { get;set;}
        public string timeZone { get;set;}

        public JsonORLLossMeasurement() {
        }
        public JsonORLLossMeasurement(ORLLossMeasurement olrMeasurement) {
            wavelength = olrMeasurement.Wavelength;
            timestamp = olrMeasurement.Timestamp;
            mainToRemoteORLLoss = olrMeasurement.MainToRemoteORLLoss;
            remoteToMainORLLoss = olrMeasurement.RemoteToMainORLLoss;
            timeZone = olrMeasurement.Timezone;
        }

        public ORLLossMeasurement ToOrlLossMeasurement()
        {
            // With mainToRemoteORLLoss 42.1 and remoteToMainORLLoss absent, the model is built as
            // (wavelength, 42.1, -1).
            var mainToRemote = mainToRemoteORLLoss.HasValue ? mainToRemoteORLLoss.Value : -1;
            var remoteToMain = remoteToMainORLLoss.HasValue ? remoteToMainORLLoss.Value : -1;
            return new ORLLossMeasurement(wavelength, mainToRemote, remoteToMain)
            {
                Timestamp = timestamp,
                Timezone = timeZone
            };
        }

        /// <summary>
        /// The time zone is not part of this text; missing ORL values print as empty text.
        /// </summary>
        public override string ToString()
        {
            return string
               .Format("\t\t\t{0} mainToRemoteORLLoss:{1} remoteToMainORLLoss:{2} timestamp:{3}  wavelength:{4}",
                    GetType(),
                    mainToRemoteORLLoss.ToString() ?? string.Empty,
                    remoteToMainORLLoss.ToString() ?? string.Empty,
                    timestamp,
                    wavelength
                );
        }
    }
}
