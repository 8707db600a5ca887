/*
 * Device-control contract that attaches a device and its engines with optional extra parameters,
 * stops it asynchronously given a cancellation source, and reports whether it is stopped.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gemini.Olts;

namespace Gemini.ManualMode
{
    public interface IGeminiDeviceControl
    {
        bool IsStopped { get; }
        Task SetDevice(object device, List<OLTSEngine> engines, params object[] additionalParams);
        Task<bool> StopDevice(CancellationTokenSource token);
    }
}
