namespace LANLADOR.RoguePlatform.CoreServices
{
    public class CheckStatusChangedState : ConnectionMonitorState
    {
        public CheckStatusChangedState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {

        }

        public override ConnectionMonitorState Execute()
        {
            // A change from the last announced state is sent to the listeners.
            _context.ReportConnectionState();

            // A live link is checked again after a wait; a lost or missing one is attempted at once.
            return _context.IsConnected ? _stateFactory.GetState(typeof(WaitingState).ToString()) : _stateFactory.GetState(typeof(AttemptConnectState).ToString());
        }
    }
}
