/*
 * Message carrying an engine index, a fiber group name and a fiber number. All three values are
 * set once in the constructor.
 */
namespace Gemini.Shared
{
    public class MainRemoteMessage
    {
        public MainRemoteMessage(int engine, string fiberGroup, long fiber)
        {
            this.Engine = engine;
            this.Fiber = fiber;
            this.FiberGroup = fiberGroup;
        }

        public int Engine { get; private set; }
        public long Fiber { get; private set; }
        public string FiberGroup { get; private set; }
    }
}
