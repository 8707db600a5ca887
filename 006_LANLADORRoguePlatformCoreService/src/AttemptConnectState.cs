/*
 * Makes one blocking connection attempt using the context's timeout, cancellation token and
 * connection parameters, then picks the next state: CheckConnectionState if the attempt completes,
 * WaitingState if it throws.
 */
using System;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    public class AttemptConnectState : ConnectionMonitorState
    {
        public AttemptConnectState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {

        }

        public override ConnectionMonitorState Execute()
        {
            var connected = false;

            try
            {
                // Wait blocks this thread until the attempt ends; a fault or cancellation is
                // rethrown by Wait, which skips the flag below and leaves connected false.
                _context.ConnectionService.Connect(_context.MsConnectTimeout, _context.Token, _context.ConnectionParams).Wait();
                connected = true;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("AttemptConnectState: Could not connect. The unit may be off or out of range. " + e);
            }

            return connected ? _stateFactory.GetState(typeof(CheckConnectionState).ToString()) : _stateFactory.GetState(typeof(WaitingState).ToString());
        }
    }
}
