/*
 * Pairs an OLTSEngine with a GeminiModes value, and both are set only through the constructor.
 */
namespace Gemini.Olts
{
    public struct EngineModes
    {
        public EngineModes(OLTSEngine engine, GeminiModes mode) : this()
        {
            Engine = engine;
            Mode = mode;
        }

        public OLTSEngine Engine { get; private set; }
        public GeminiModes Mode { get; private set; }
    }
}
