/*
 * Decides whether a result passes for a fiber group. A null result, or one with neither loss nor
 * ORL measurements, counts as a pass. Otherwise the loss limit must pass and, when orlLimit is
 * given, the ORL limit as well. A null loss limit counts as passing.
 */
using System.Linq;
using Gemini.Models;

namespace Gemini.ExtensionMethods
{
    public static class ResultExtensions
    {
        public static bool DidTestFiberPass(this Result result, FiberGroup fiberGroup, Limit limit, Limit orlLimit)
        {
            if (result == null)
                return true;

            var haveData = result.Data?.LossMeasurements?.Any() ?? false;
            // A null ORLLossMeasurements list counts as having no ORL data.
            var haveORLData = result.Data?.ORLLossMeasurements?.Any() ?? false;

            if ((!haveData && !haveORLData))
                return true;

            bool didPass = limit?.Passes(result.Data, fiberGroup) ?? true;

            if(orlLimit != null){
                // Example: the loss limit passes but the ORL limit fails, so the result fails.
                didPass = didPass && orlLimit.Passes(result.Data, fiberGroup);
			}

            return didPass;
        }
    }
}
