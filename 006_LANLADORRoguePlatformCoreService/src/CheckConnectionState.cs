/*
 * Asks the connection service once whether it is connected, blocking until it answers, stores the
 * answer in the shared context's IsConnected and always moves on to CheckStatusChangedState.
 */
namespace LANLADOR.RoguePlatform.CoreServices
{
    public class CheckConnectionState : ConnectionMonitorState
    {
        public CheckConnectionState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {

        }

        public override ConnectionMonitorState Execute()
        {
            var isConnectedTask = _context.ConnectionService.IsConnected();
            isConnectedTask.Wait();

            // Wait has already completed the task, so Result returns without blocking again.
            _context.IsConnected = isConnectedTask.Result;

            return _stateFactory.GetState(typeof(CheckStatusChangedState).ToString());
        }
    }
}
