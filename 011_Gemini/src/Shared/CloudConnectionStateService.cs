using GalaSoft.MvvmLight.Messaging;
using Gemini.Models;
using Gemini.Services;
using Plugin.Connectivity.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared
{
    /// <summary>
    /// A class for managing and keeping track of the cloud connection state.
    /// </summary>
    /// <remarks>
    /// This class allows the application to keep track of the current cloud connection state.
    /// Methods are invoked to change the state as needed. Many of these methods are accessed via CloudConnectionStateProcessor
    /// rather than directly so the app's intention is clear.
    /// </remarks>
    /// <example>
    /// The following code shows the ideal use case for logging in, syncing something, and logging out.
    ///
    /// <code>
    /// CloudConnectionStateProcessor.GetInstance().LogIn();
    /// try
    /// {
    ///     CloudConnectionStateProcessor.GetInstance().StartSync();
    ///     // Do stuff requiring connecting.
    ///     CloudConnectionStateProcessor.GetInstance().EndSync();
    /// }
    /// catch(CloudConnectionStateException ccEx)
    /// {
    ///     // Deal with sync problem
    ///     throw;
    /// }
    /// finally
    /// {
    ///     CloudConnectionStateProcess.GetInstance().LoggingOut();
    ///     // Do cleanup
    ///     CloudConnectionStateProcess.GetInstance().LogOut();
    /// }
    /// </code>
    /// </example>
    public class CloudConnectionStateService
    {

        private IMessenger _messenger;
        private ILogger _logger;
        /// <summary>
        /// Starts false and is only ever set false, so the stats block in CheckConnectivity never
        /// runs.
        /// </summary>
        private bool _logNetworkStats = false; // we'll only log this once to cut back on logspam
        /// <summary>
        /// Counts syncs started and not yet ended, and is only changed inside the SyncState setter
        /// under _lockSync.
        /// </summary>
        private int _syncCounter;
        private CloudConnectionStateEnum _connectionState;
        private CloudSyncStateEnum _syncState;

        private object _lockConnection = new object();   // locks access to _connnectionState.
        private object _lockSync = new object();   // locks access to _syncState.
        protected internal IConnectivity _networkConnectionService;

        #region Constructor
        public CloudConnectionStateService(IMessenger messenger, ILogger logger, IConnectivity networkConnectionService)
        {
            _messenger = messenger;
            _networkConnectionService = networkConnectionService;
            _logger = logger;

            this.ConnectionState = CloudConnectionStateEnum.Offline;
            this.SyncState = CloudSyncStateEnum.NotSyncing;

            // Any platform connectivity change re-checks the network. A drop also forces every
            // tracked sync to end.
            _networkConnectionService.ConnectivityChanged += (sender, e) =>
            {
                CheckConnectivity("CloudConnectionStateService[cons]", false, true);
            };
            this.NetworkState = IsNetworkAvailable() ? NetworkStateEnum.NetworkAvailable : NetworkStateEnum.NetworkUnavailable;
        }
        #endregion

        #region Properties
        public NetworkStateEnum NetworkState
        {
            get; private set;
        }
        public CloudConnectionStateEnum ConnectionState
        {
            get
            {
                lock (_lockConnection)
                {
                    return this._connectionState;
                }
            }

            private set
            {
                lock (_lockConnection)
                {
                    this._connectionState = value;
                }
            }
        }

        public CloudSyncStateEnum SyncState
        {
            get
            {
                lock (_lockSync)
                {
                    return this._syncState;
                }
            }

            // The setter keeps a count rather than simply storing the value. Setting Syncing adds
            // one, and NotSyncing removes one and is only stored when the count reaches zero.
            private set
            {
                lock (_lockSync)
                {
                    switch (value)
                    {
                        case CloudSyncStateEnum.Syncing:
                            {
                                this._syncCounter += 1;
                                this._syncState = value;
                                break;
                            }

                        // SyncingWithBacklog is only reached through StartSync, and it also counts
                        // as one more sync.
                        case CloudSyncStateEnum.SyncingWithBacklog:
                            {
                                this._syncCounter += 1;
                                this._syncState = value;
                                break;
                            }

                        case CloudSyncStateEnum.NotSyncing:
                            {
                                if (this._syncCounter > 0)
                                {
                                    this._syncCounter -= 1;
                                }
                                if (this._syncCounter == 0)
                                {
                                    this._syncState = value;
                                }
                                else
                                {
                                    // With syncs still counted, the state falls back to
                                    // SyncingWithBacklog even if it was Syncing before.
                                    this._syncState = CloudSyncStateEnum.SyncingWithBacklog;
                                    if (_logger != null)
                                    {
                                        this._logger.Debug("{0}.SyncState[set] reports {1} syncs in queue or in process.", this.GetType(), this._syncCounter);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Changes <see cref="CloudConnectionStateEnum"/> to <see cref="CloudConnectionStateEnum.Online "/>.
        /// </summary>
        /// <exception cref="CloudConnectionStateException">thrown when <see cref="CloudConnectionStateEnum"/> is not in state <see cref="CloudConnectionStateEnum.Offline"/></exception>
        public void LogIn()
        {

            // Calling this while Online does nothing, so repeated calls are harmless. Paused and
            // LoggingOut throw.
            if (ConnectionState != CloudConnectionStateEnum.Offline && ConnectionState != CloudConnectionStateEnum.Online)
            {
                throw new CloudConnectionStateException("Invalid state for LogIn", CloudConnectionStateEnum.Online,
                    new List<CloudConnectionStateEnum> { CloudConnectionStateEnum.Offline, CloudConnectionStateEnum.Online });
            }
            if (ConnectionState != CloudConnectionStateEnum.Online)
            {
                ConnectionState = CloudConnectionStateEnum.Online;
                // The old-state field always says Offline, since this is only reached from
                // Offline.
                _messenger.Send(new CloudConnectStateChangedMessage(CloudConnectionStateEnum.Offline, ConnectionState));
            }
        }

        /// <summary>
        /// Changes <see cref="CloudConnectionStateEnum"/> to <see cref="CloudConnectionStateEnum.LoggingOut"/>.
        /// </summary>
        /// <exception cref="CloudConnectionStateException">thrown when <see cref="CloudConnectionStateEnum"/> is not in state <see cref="CloudConnectionStateEnum.Online"/> or
        /// <see cref="CloudConnectionStateEnum.Offline"/></exception>
        public void LoggingOut()
        {

            // Offline is also accepted, but the message still reports Online as the old state.
            if (ConnectionState != CloudConnectionStateEnum.Online && ConnectionState != CloudConnectionStateEnum.Offline)
            {
                throw new CloudConnectionStateException("Invalid state for LoggingOut", CloudConnectionStateEnum.LoggingOut,
                    new List<CloudConnectionStateEnum> { CloudConnectionStateEnum.Online, CloudConnectionStateEnum.Offline });
            }
            // Because of the guard above the state is never LoggingOut here, so the warning branch
            // cannot run.
            if (ConnectionState != CloudConnectionStateEnum.LoggingOut)
            {
                ConnectionState = CloudConnectionStateEnum.LoggingOut;
                _messenger.Send(new CloudConnectStateChangedMessage(CloudConnectionStateEnum.Online, ConnectionState));
            }
            else
            {
                _logger.Warning(string.Format("{0}.LoggingOut invoked but state was already LoggingOut.", this.GetType()));
            }
        }

        /// <summary>
        /// Changes <see cref="CloudConnectionStateEnum"/> to <see cref="CloudConnectionStateEnum.Offline"/>.
        /// </summary>
        /// <exception cref="CloudConnectionStateException">thrown when <see cref="CloudConnectionStateEnum"/> is not in state <see cref="CloudConnectionStateEnum.LoggingOut"/></exception>
        public void LogOut()
        {

            if (ConnectionState != CloudConnectionStateEnum.LoggingOut)
            {
                throw new CloudConnectionStateException("Invalid state for LogOut", CloudConnectionStateEnum.Offline,
                    new List<CloudConnectionStateEnum> { CloudConnectionStateEnum.LoggingOut });
            }
            ConnectionState = CloudConnectionStateEnum.Offline;
            _messenger.Send(new CloudConnectStateChangedMessage(CloudConnectionStateEnum.LoggingOut, ConnectionState));
        }

        /// <summary>
        /// Changes <see cref="CloudConnectionStateEnum"/> to <see cref="CloudConnectionStateEnum.Paused"/>.
        /// </summary>
        /// <exception cref="CloudConnectionStateException">thrown when <see cref="CloudConnectionStateEnum"/> is not in state <see cref="CloudConnectionStateEnum.Online"/></exception>
        public void Pause()
        {
            if (ConnectionState != CloudConnectionStateEnum.Online)
            {
                // The exception message says LogOut, although this is the Pause transition.
                throw new CloudConnectionStateException("Invalid state for LogOut", CloudConnectionStateEnum.Paused,
                    new List<CloudConnectionStateEnum> { CloudConnectionStateEnum.Online });
            }

            ConnectionState = CloudConnectionStateEnum.Paused;
            _messenger.Send(new CloudConnectStateChangedMessage(CloudConnectionStateEnum.Online, ConnectionState));
        }

        /// <summary>
        /// Changes <see cref="CloudConnectionStateEnum"/> to <see cref="CloudConnectionStateEnum.Online"/>.
        /// </summary>
        /// <exception cref="CloudConnectionStateException">thrown when <see cref="CloudConnectionStateEnum"/> is not in state <see cref="CloudConnectionStateEnum.Paused"/></exception>
        public void Resume()
        {

            if (ConnectionState != CloudConnectionStateEnum.Paused)
            {
                throw new CloudConnectionStateException("Invalid state for Resume", CloudConnectionStateEnum.Online,
                    new List<CloudConnectionStateEnum> { CloudConnectionStateEnum.Paused });
            }
            ConnectionState = CloudConnectionStateEnum.Online;
            _messenger.Send(new CloudConnectStateChangedMessage(CloudConnectionStateEnum.Paused, ConnectionState));
        }

        /// <summary>
        /// Changes <see cref="CloudSyncStateEnum"/> to <see cref="CloudSyncStateEnum.Syncing"/> or
        ///  <see cref="CloudSyncStateEnum.SyncingWithBacklog"/>.
        /// </summary>
        /// <returns>the number of syncs in progress or waiting, including this one</returns>
        /// <remarks>StartSync attempts to transition to states <see cref="CloudSyncStateEnum.Syncing"/> and <see cref="CloudSyncStateEnum.SyncingWithBacklog"/>. But transition
        /// to <see cref="CloudSyncStateEnum.SyncingWithBacklog"/> is not allowed (and instead transitions to <see cref="CloudSyncStateEnum.Syncing"/>) if the <see cref="CloudSyncStateEnum"/>
        /// mechanism is unaware of any other syncs in process.
        /// </remarks>

        public int StartSync()
        {


            // The counter rises on every call, including SyncingWithBacklog to itself. Each
            // StartSync therefore needs one matching EndSync.
            switch (SyncState)
            {
                case CloudSyncStateEnum.NotSyncing:
                    {
                        SyncState = CloudSyncStateEnum.Syncing;
                        _messenger.Send(new CloudSyncStateChangedMessage(CloudSyncStateEnum.NotSyncing, SyncState));
                        break;
                    }
                case CloudSyncStateEnum.Syncing:
                    {
                        SyncState = CloudSyncStateEnum.SyncingWithBacklog;
                        _messenger.Send(new CloudSyncStateChangedMessage(CloudSyncStateEnum.Syncing, SyncState));
                        _logger?.Debug("{0}.StartSync entered state SyncingWithBacklog", GetType());
                        break;
                    }
                case CloudSyncStateEnum.SyncingWithBacklog:
                    {
                        _logger?.Debug("{0}.StartSync entered state SyncingWithBacklog while already in that state", GetType());
                        // Assigning the same value is still needed, since it is what raises the
                        // counter.
                        SyncState = CloudSyncStateEnum.SyncingWithBacklog;
                        break;
                    }
            }
            // Read outside _lockSync, so another thread may have changed it already.
            return _syncCounter;
        }

        /// <summary>
        /// Changes <see cref="CloudSyncStateEnum"/> to <see cref="CloudSyncStateEnum.NotSyncing"/>.
        /// </summary>
        /// <returns>the decremented number of syncs in progress or waiting.</returns>
        /// <remarks>EndSync decrements the <see cref="CloudSyncStateEnum"/> mechanism's view of the number of syncs in process or waiting, but it will not transition from
        /// states <see cref="CloudSyncStateEnum.Syncing"/> or <see cref="CloudSyncStateEnum.SyncingWithBacklog"/> to state <see cref="CloudSyncStateEnum.NotSyncing"/> unless 
        /// the <see cref="CloudSyncStateEnum"/> mechanism believes there are no other syncs in process. The current state will remain and
        /// a debug message is logged if the state is expected to change to <see cref="CloudSyncStateEnum.NotSyncing"/> but other syncs are believed to be
        /// in progress or in the queue.
        /// </remarks>
        public int EndSync()
        {
            switch (SyncState)
            {
                case CloudSyncStateEnum.Syncing:
                    {
                        // Reading the state back shows whether the setter allowed NotSyncing or
                        // kept the backlog state because other syncs are still counted.
                        SyncState = CloudSyncStateEnum.NotSyncing;
                        if (SyncState == CloudSyncStateEnum.NotSyncing)
                        {
                            _messenger.Send(new CloudSyncStateChangedMessage(CloudSyncStateEnum.Syncing, SyncState));
                        }
                        else
                        {
                            _logger?.Debug("{0}.EndSync in state .Syncing thinks there's still at least 1 sync in process. SyncState remains at:{1}", GetType(), SyncState);
                        }
                        break;
                    }
                case CloudSyncStateEnum.SyncingWithBacklog:
                    {
                        SyncState = CloudSyncStateEnum.NotSyncing;
                        if (SyncState == CloudSyncStateEnum.NotSyncing)
                        {
                            _messenger.Send(new CloudSyncStateChangedMessage(CloudSyncStateEnum.SyncingWithBacklog, SyncState));
                        }
                        else
                        {
                            // Unlike the Syncing branch, this logs the counter and not the state.
                            _logger?.Debug("{0}.EndSync in state .SyncingWithBacklog thinks there's still at least 1 sync in process. Sync state remains at:{1}", GetType(), this._syncCounter);
                        }
                        break;
                    }
            }
            // Calling this in NotSyncing does nothing and returns the current count.
            return this._syncCounter;
        }

        public void SyncFailed()
        {

            if (_logger != null)
            {
                _logger.Warning(string.Format("{0}.SyncFailed invoked.", this.GetType()));
            }
            // Each EndSync lowers the counter by one, so the loop ends once the counter reaches
            // zero.
            while (SyncState != CloudSyncStateEnum.NotSyncing)
            {
                // In the event there are multiple syncs going on, kill them all since we don't need to track them anymore.
                EndSync();
            }
        }

        /// <summary>
        /// Reports whether there seems to be a network connection.
        /// </summary>
        public void CheckConnectivity(string requestingClassMethodName = "", bool throwException = false, bool handleReconnect = false)
        {
            if (!this._networkConnectionService.IsConnected)
            {
                _logger.Error(
                    "Network connection went down, as detected by {0}.CheckConnectivity. Network status requested by {1}.",
                    this.GetType(),
                    requestingClassMethodName);
                // Marks the network as down and also ends every tracked sync, even when
                // throwException is false.
                this.NetworkUnavailable();

                if (throwException)
                {
                    throw new CloudConnectionStateException("Network access has been lost. Check data connection.");
                }
            }
            else
            {
                // When reconnect handling is off, the network is never marked available again,
                // even if it was marked unavailable earlier.
                if (handleReconnect)
                    this.NetworkAvailable();

                if (_logNetworkStats)
                {
                    _logger.Warning(string.Format("{0}.CheckConnectivity Has network connection?  {1}", this.GetType(), this._networkConnectionService.IsConnected));
                    _logger.Warning(string.Format("{0}.CheckConnectivity connection types {1}", this.GetType(), string.Join(",", this._networkConnectionService.ConnectionTypes)));
                    _logger.Warning(string.Format("{0}.CheckConnectivity bandwidths {1}", this.GetType(), string.Join(",", this._networkConnectionService.Bandwidths)));
                    _logNetworkStats = false;
                }
            }
        }

        public void NetworkAvailable()
        {
            if (NetworkState != NetworkStateEnum.NetworkAvailable)
            {
                this.NetworkState = NetworkStateEnum.NetworkAvailable;
                // The old-state field is fixed, since this branch only runs after a change from
                // unavailable.
                _messenger.Send(new NetworkConnectionStateChangedMessage(NetworkStateEnum.NetworkUnavailable, NetworkState));
            }
        }

        public void NetworkUnavailable()
        {
            if (this.NetworkState != NetworkStateEnum.NetworkUnavailable)
            {
                this.NetworkState = NetworkStateEnum.NetworkUnavailable;
                _messenger.Send(new NetworkConnectionStateChangedMessage(NetworkStateEnum.NetworkAvailable, NetworkState));
            }
            // Runs even when the network was already unavailable, so every call clears all tracked
            // syncs.
            this.SyncFailed();
        }

        #endregion
        private bool IsNetworkAvailable()
        {
            return _networkConnectionService.IsConnected;
        }
    }
}
