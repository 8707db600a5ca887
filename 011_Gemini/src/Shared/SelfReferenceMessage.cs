/*
 * JSON message with self-reference data as single-precision WavelengthIndexResultPair entries,
 * plus a result code and an engine id, under keys sr, c and e.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class SelfReferenceMessage
    {
        public SelfReferenceMessage() { }

        [JsonProperty("sr")]
        public List<WavelengthIndexResultPair<Single>> SelfReferenceData { get; set; }

        [JsonProperty("c")]
        public int ResultCode { get; set; }

        [JsonProperty("e")]
        public Int32 EngineId { get; set; }
    }
}
