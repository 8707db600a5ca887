namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// One step of the connection monitor: Execute does the step's work and returns the state to
    /// run next, looked up in the factory by type name.
    /// </summary>
    public abstract class ConnectionMonitorState
    {
        protected readonly ConnectionMonitorStateContext _context;
        protected readonly ConnectionMonitorStateFactory _stateFactory;

        protected ConnectionMonitorState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
        {
            _context = context;
            _stateFactory = stateFactory;
        }

        public abstract ConnectionMonitorState Execute();

        /// <summary>
        /// The state to run when Execute throws.
        /// </summary>
        public virtual ConnectionMonitorState GetErrorState()
        {
            return _stateFactory.GetState(typeof(ConnectionErrorState).ToString());
        }
    }
}
