/*
 * Mirrors an ORLLossReference for JSON sync, carrying a minimum and maximum ORL value for each
 * direction plus wavelength, timestamp, time zone and reference method. The constructor copies all
 * eight fields from the model. ToOrlLossReference passes the four bounds to the model constructor
 * in the order min and max main-to-remote, then min and max remote-to-main, using -1 for any that
 * is missing. The underscore property names are the JSON member names Newtonsoft.Json writes and
 * reads by default.
 */
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonORLLossReference
    {
        public long wavelength { get; set; }
        public long timestamp { get; set; }
        public double? min_mainToRemoteORLLoss { get; set; }
        public double? max_mainToRemoteORLLoss { get; set; }
        public double? min_remoteToMainORLLoss { get; set; }
        public double? max_remoteToMainORLLoss { get; set; }
        public string timeZone { get; set; }
        public string referenceMethod { get; set; }

        public JsonORLLossReference()
        {
        }
        public JsonORLLossReference(ORLLossReference orlReference)
        {
            wavelength = orlReference.Wavelength;
            timestamp = orlReference.Timestamp;
            min_mainToRemoteORLLoss = orlReference.MinMainToRemoteORLLoss;
            max_mainToRemoteORLLoss = orlReference.MaxMainToRemoteORLLoss;
            min_remoteToMainORLLoss = orlReference.MinRemoteToMainORLLoss;
            max_remoteToMainORLLoss = orlReference.MaxRemoteToMainORLLoss;
            referenceMethod = orlReference.ReferenceMethod;
            timeZone = orlReference.Timezone;
        }

        public ORLLossReference ToOrlLossReference()
        {
            // Each bound defaults on its own, so JSON with only max_mainToRemoteORLLoss 55 yields
            // (wavelength, -1, 55, -1, -1); the argument order must match the constructor's, since
            // all four are doubles and a swap would still compile.
            var minmainToRemote = min_mainToRemoteORLLoss.HasValue ? min_mainToRemoteORLLoss.Value : -1;
            var maxmainToRemote = max_mainToRemoteORLLoss.HasValue ? max_mainToRemoteORLLoss.Value : -1;
            var minremoteToMain = min_remoteToMainORLLoss.HasValue ? min_remoteToMainORLLoss.Value : -1;
            var maxremoteToMain = max_remoteToMainORLLoss.HasValue ? max_remoteToMainORLLoss.Value : -1;
            return new ORLLossReference(wavelength, minmainToRemote, maxmainToRemote, minremoteToMain, maxremoteToMain)
            {
                Timestamp = timestamp,
                Timezone = timeZone,
                ReferenceMethod = referenceMethod
            };
        }

        /// <summary>
        /// Max values print first, then min values, then method, timestamp, time zone and
        /// wavelength.
        /// </summary>
        public override string ToString()
        {
            return string
               .Format("\t\t\t{0} max_mainToRemoteORLLoss:{1} max_remoteToMainORLLoss:{2}",
                    GetType(),
                    max_mainToRemoteORLLoss.ToString() ?? string.Empty,
                    max_remoteToMainORLLoss.ToString() ?? string.Empty)
               + "min_mainToRemoteORLLoss:" + (min_mainToRemoteORLLoss.ToString() ?? string.Empty)
               + " min_remoteToMainORLLoss: " + (min_remoteToMainORLLoss.ToString() ?? string.Empty)
                + string.Format("referenceMethod:{0} timestamp:{1} timezone:{2} wavelength:{3}",
                        referenceMethod,
                        timestamp,
                        timeZone,
                        wavelength);
        }
    }
}
