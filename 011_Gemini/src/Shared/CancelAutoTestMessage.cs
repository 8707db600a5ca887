/*
 * Carries the message for cancelling an automatic test, which Json.NET serializes under the key
 * "cancelautomsg".
 */
using System;
using Newtonsoft.Json;

namespace Gemini.Shared
{
    public class CancelAutoTestMessage
    {
        public CancelAutoTestMessage(String msg)
        {
            this.InternalMessage = msg;
        }

        [JsonProperty("cancelautomsg")]
        public String InternalMessage { get; private set; }
    }
}
