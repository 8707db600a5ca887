/*
 * Mirrors a LossReference for JSON sync, adding the reference length and reference method to the
 * fields a loss measurement carries. The constructor copies those fields from the model.
 * ToLossReference rebuilds it, turning a missing directional loss into -1 and a missing length
 * into 0.0.
 */
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonLossReference
    {
        public long wavelength { get; set; }
        public long timestamp { get; set; }
        public double? mainToRemoteLoss { get; set; }
        public double? remoteToMainLoss { get; set; }
        public double? length { get; set; }
        public string referenceMethod { get; set; }
        public string timeZone { get; set; }

        public JsonLossReference()
        {
        }
        public JsonLossReference(LossReference lossReference,double referenceLength)
        {
            wavelength = lossReference.Wavelength;
            timestamp = lossReference.Timestamp;
            mainToRemoteLoss = lossReference.MainToRemoteLoss;
            remoteToMainLoss = lossReference.RemoteToMainLoss;
            length = lossReference.Length;
            referenceMethod = lossReference.ReferenceMethod;
            timeZone = lossReference.Timezone;
        }

        public LossReference ToLossReference()
        {
            // Defaults differ by field: missing losses become -1 but a missing length becomes 0.0,
            // so length null with both losses set gives LossReference(wavelength, m, r, 0.0).
            var mainToRemote = mainToRemoteLoss.HasValue ? mainToRemoteLoss.Value : -1;
            var remoteToMain = remoteToMainLoss.HasValue ? remoteToMainLoss.Value : -1;
            var len = length.HasValue ? length.Value : 0.0;
            return new LossReference(wavelength, mainToRemote, remoteToMain, len)
            {
                Timestamp = timestamp,
                ReferenceMethod = referenceMethod,
                Timezone = timeZone
            };
        }

        /// <summary>
        /// Only the method, time zone and length are printed; a null length prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return string
                .Format("\t\t\t{0} referenceMethod:{1} timeZone:{2} length:{3}",
                    GetType(),
                    referenceMethod ?? string.Empty,
                    timeZone ?? string.Empty,
                    length != null ? length.ToString() : string.Empty
                );
        }
    }
}
