/*
 * Hands out OLS, OPM and OLTS devices for a requested HardwareSelection and tracks the active
 * selection, the processing state and the activated engines. It also wraps start, stop, cleanup
 * and engine listing; RequestHardware returns a bool, and stopOnComplete defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    public interface IGeminiHardwareService
    {
        bool RequestHardware(HardwareSelection selection, bool stopOnComplete = false);
        void CancelCurrentRequest();
        bool IsProcessing { get; }
        HardwareSelection ActiveSelection { get; }
        List<OLTSEngine> ActivatedEngines { get; }

        Task<bool> CleanSlateAsync();

        IOLS GetOls( );
        IOPM GetOpm();
        IOLTS GetOlts();
        object GetReferencedDevice();
        void Start();
        void Stop();

        Task<IList<OLTSEngine>> GetAvailableEngines();
    }
}
