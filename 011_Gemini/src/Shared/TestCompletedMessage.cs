using Newtonsoft.Json;

namespace Gemini.Shared
{
    /// <summary>
    /// Sent to cell from Tower indicating that a test attempt just completed.
    /// Also sent from Tower to cell attached to an OltsTestSetResult that is just for sharing the results
    /// of testing with the store & forward mechanism.  In that case, it simply serves to indicate that the
    /// first message in the sequence does exist.
    /// </summary>
    public class TestCompletedMessage
    {
        public TestCompletedMessage(int engine, bool didPass)
        {
            Engine = engine;
            DidPass = didPass;
        }

        /// <summary>
        /// Short JSON keys keep the message small; renaming them breaks readers of existing
        /// payloads. There is no parameterless constructor, so deserializing this type relies on
        /// this constructor.
        /// </summary>
        [JsonProperty("e")]
        public int Engine { get; private set; }
        [JsonProperty("tpassed")]
        public bool DidPass { get; private set; }
    }
}
