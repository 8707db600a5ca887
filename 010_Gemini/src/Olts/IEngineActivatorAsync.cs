/*
 * Task-based engine cleanup, listing and activation, each taking a CancellationTokenSource and
 * reporting success as a bool. The two activation overloads differ only in whether a list of link
 * delays is passed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    public interface IEngineActivatorAsync
    {
        Task<bool> CleanSlateAysnc(CancellationTokenSource cancelSource);
        Task<IList<OLTSEngine>> GetEnginesAsync(CancellationTokenSource cancelSource);
        Task<bool> ActivateEnginesAsync(List<OLTSEngine> engines, GeminiModes mode, CancellationTokenSource cancelSource);
        Task<bool> ActivateEnginesAsync(List<OLTSEngine> engines, List<int> linkDelays, GeminiModes mode, CancellationTokenSource cancelSource);
    }
}
