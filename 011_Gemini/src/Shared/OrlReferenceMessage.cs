using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    /// <summary>
    /// Short JSON names must match what the tester sends. MaxOrMin is 0 for a minimum ORL reading
    /// and 1 for a maximum.
    /// </summary>
    public class OrlReferenceMessage
    {
        public OrlReferenceMessage() { }

        [JsonProperty("r")]
        public List<WavelengthIndexResultPair<Int32>> OrlReferenceValue { get; set; }

        [JsonProperty("x")]
        /// <summary>
        /// Used to indicate whether the minOrl(0) or maxOrl(1) was obtained.
        /// </summary>
        public int MaxOrMin { get; set; }

        [JsonProperty("c")]
        public int ResultCode { get; set; }

        [JsonProperty("e")]
        public Int32 EngineId { get; set; }
    }
}
