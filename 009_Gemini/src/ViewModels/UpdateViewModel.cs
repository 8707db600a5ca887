/*
 * Reports whether the Rogue connection monitor is connected, blocking the caller until the
 * monitor's check finishes, with state-transition logging turned off.
 */
using LANLADOR.RoguePlatform.CoreServices;

namespace Gemini.ViewModels
{
    public class UpdateViewModel : GeminiViewModelBase
    {
        private readonly IRogueConnectionMonitor _monitor;
        public UpdateViewModel(IRogueConnectionMonitor monitor)
        {
            _monitor = monitor;
            _monitor.LogStateTransitions = false;
        }

        public bool IsRogueConnected()
        {
            // Set again before each check, because other users of the monitor may have turned
            // logging back on.
            _monitor.LogStateTransitions = false;
            var task = _monitor.IsConnected();
            // Wait blocks the calling thread until the connection check completes.
            task.Wait();
            return task.Result;
        }
    }
}
