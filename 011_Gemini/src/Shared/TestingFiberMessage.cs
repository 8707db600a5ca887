/*
 * JSON message naming an engine, a fiber group and a fiber number under keys e, fg and ftest. The
 * constructor sets all three, and the setters are private.
 */
using Newtonsoft.Json;

namespace Gemini.Shared
{
    public class TestingFiberMessage
    {
        public TestingFiberMessage(int engine, string fiberGroup, long fiber)
        {
            this.Engine = engine;
            this.Fiber = fiber;
            this.FiberGroup = fiberGroup;
        }

        [JsonProperty("e")]
        public int Engine { get; private set; }

        [JsonProperty("ftest")]
        public long Fiber { get; private set; }

        [JsonProperty("fg")]
        public string FiberGroup { get; private set; }
    }
}
