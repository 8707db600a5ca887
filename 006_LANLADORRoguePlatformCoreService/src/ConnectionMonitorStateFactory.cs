using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Holds one instance of each state under a name, by convention the state's full type name.
    /// </summary>
    public class ConnectionMonitorStateFactory
    {
        private readonly Dictionary<string, ConnectionMonitorState> _states;

        public ConnectionMonitorStateFactory()
        {
            _states = new Dictionary<string, ConnectionMonitorState>();
        }

        /// <summary>
        /// A state registered again under the same name replaces the earlier one.
        /// </summary>
        public void RegisterState(ConnectionMonitorState state, string name)
        {
            lock (_states)
            {
                _states[name] = state;
            }
        }

        /// <summary>
        /// Returns null for a name that was never registered, which ends the monitor's run.
        /// </summary>
        public ConnectionMonitorState GetState(string name)
        {
            lock (_states)
            {
                ConnectionMonitorState state;
                if (_states.TryGetValue(name, out state))
                {
                    return state;
                }
            }

            Logger.GetLogger().Log("ConnectionMonitorStateFactory: no state registered as {0}", name);
            return null;
        }
    }
}
