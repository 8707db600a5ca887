/*
 * Resets the shared context to its initial state and returns the context's StartState, so the
 * machine begins again from its first state.
 */
using System;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    public class CleanSlateState : ConnectionMonitorState
    {
        public CleanSlateState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {

        }

        public override ConnectionMonitorState Execute()
        {
            try
            {
                _context.SetToInitialState();
            }
            catch (Exception x)
            {
                Logger.GetLogger().Log("Failed to clean slate the connection state machine: e={0}", x);
            }

            // A failed reset is only logged, so StartState is still returned; the result is null
            // only if the context itself is null.
            return _context?.StartState;
        }
    }
}
