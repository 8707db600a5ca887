using System;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Runs after a state threw: drops the connection, which may be in an unknown state, and starts
    /// over through CleanSlateState.
    /// </summary>
    public class ConnectionErrorState : ConnectionMonitorState
    {
        public ConnectionErrorState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {

        }

        public override ConnectionMonitorState Execute()
        {
            Logger.GetLogger().Log("ConnectionErrorState: the connection monitor failed: e={0}", _context.LastError);

            try
            {
                var service = _context.ConnectionService;
                if (service != null && service.IsConnected().Result)
                {
                    service.Disconnect().Wait();
                }
            }
            catch (Exception x)
            {
                Logger.GetLogger().Log("ConnectionErrorState: could not disconnect: e={0}", x);
            }

            return _stateFactory.GetState(typeof(CleanSlateState).ToString());
        }
    }
}
