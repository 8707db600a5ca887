/*
 * Groups an activator, a list of engines, a list of link delays and a settable Task into one item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    public class GeminiEngineActivatorQueuedItem
    {
        public Task Task { get; set; }
        public IEngineActivator Activator { get; private set; }
        public List<OLTSEngine> Engines { get; private set; }
        public List<int> LinkDelays { get; private set; }

        public GeminiEngineActivatorQueuedItem(IEngineActivator device, List<OLTSEngine> engines)
        {
            Activator = device;
            Engines = engines;
            // Without explicit delays, the list starts empty rather than null.
            LinkDelays = new List<int>();
        }

        public GeminiEngineActivatorQueuedItem(IEngineActivator device, List<OLTSEngine> engines, List<int> linkDelays)
        {
            Activator = device;
            Engines = engines;
            // The caller's list is stored as a reference, not copied, so later changes the caller
            // makes to it show here.
            LinkDelays = linkDelays;
        }
    }
}
