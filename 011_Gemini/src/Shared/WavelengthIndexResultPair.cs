using Newtonsoft.Json;

namespace Gemini.Shared
{
    /// <summary>
    /// Simple class to allow indexing the wavelength along with the result when
    /// building up collections to send across the wire.
    /// </summary>
    public class WavelengthIndexResultPair<T>
    {
        /// <summary>
        /// Short JSON keys keep each serialized pair small; renaming them breaks readers of
        /// existing payloads.
        /// </summary>
        [JsonProperty("w")]
        public byte Wavelength { get; set; }
        [JsonProperty("r")]
        public T Result { get; set; }
    }
}
