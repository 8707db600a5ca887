/*
 * Activates a list of engines in one GeminiModes mode, optionally cleaning first, and lists the
 * available engines; IOLS, IOPM and IOLTS extend it.
 */
using System.Collections.Generic;

namespace Gemini.Olts
{
    public interface IEngineActivator
    {
        void ActivateEngines(List<OLTSEngine> engines, List<int> linkDelays, bool cleanFirst, GeminiModes mode, OnActivated successCallback, OnErrorListener exceptionCallback);
        void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false);
    }
}
