using System;
using System.Threading;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// What the connection monitor's states share: the service and parameters being monitored, the
    /// last reading of the link and the last state announced to listeners.
    /// </summary>
    public class ConnectionMonitorStateContext
    {
        public const int DEFAULT_CONNECT_TIMEOUT_MS = 30000;
        public const int DEFAULT_TIME_BETWEEN_CHECKS_MS = 5000;

        public ConnectionMonitorStateContext()
        {
            MsConnectTimeout = DEFAULT_CONNECT_TIMEOUT_MS;
            TimeBetweenChecksMs = DEFAULT_TIME_BETWEEN_CHECKS_MS;
            SetToInitialState();
        }

        /// <summary>
        /// Raised with the new value when the announced connection state changes.
        /// </summary>
        public event Action<bool> ConnectionChanged;

        public IRogueConnectionService ConnectionService { get; set; }

        public IRogueConnectionParams ConnectionParams { get; set; }

        public int MsConnectTimeout { get; set; }

        public int TimeBetweenChecksMs { get; set; }

        /// <summary>
        /// Cancels connect attempts and waits; the monitor cancels it when stopped.
        /// </summary>
        public CancellationTokenSource Token { get; set; }

        /// <summary>
        /// The last reading of the service's connection.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The connection state last announced through ConnectionChanged.
        /// </summary>
        public bool ReportedConnected { get; private set; }

        public Exception LastError { get; set; }

        public ConnectionMonitorState StartState { get; set; }

        /// <summary>
        /// Forgets the last reading and error. The announced state is kept, so a link lost meanwhile
        /// is still announced by the next check.
        /// </summary>
        public void SetToInitialState()
        {
            IsConnected = false;
            LastError = null;
            if (Token == null)
            {
                Token = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Announces IsConnected when it differs from the last announced state.
        /// </summary>
        /// <returns>True if the state changed</returns>
        public bool ReportConnectionState()
        {
            var connected = IsConnected;
            if (connected == ReportedConnected)
            {
                return false;
            }

            ReportedConnected = connected;
            ConnectionChanged?.Invoke(connected);
            return true;
        }
    }
}
