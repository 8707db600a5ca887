/*
 * JSON message carrying a list of single-precision WavelengthIndexResultPair entries, a result
 * code and an engine id, under keys o, c and e.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class ReferenceOrlMessage
    {
        public ReferenceOrlMessage() { }

        [JsonProperty("o")]
        public List<WavelengthIndexResultPair<Single>> OrlResults { get; set; }

        [JsonProperty("c")]
        public int ResultCode { get; set; }

        [JsonProperty("e")]
        public Int32 EngineId { get; set; }
    }
}
