/*
 * Runs installs of a saved package list on a background thread, driven by messenger messages it
 * registers for at construction. An InstallerPackagesFoundMessage stores the packages, installer
 * and notification action, and starts a run at once if Start has been called; otherwise Start uses
 * them later. Each run creates its own CancellationTokenSource, publishes it in _tokenSource and
 * installs packages one at a time. A foreground InstallStartedMessage, Stop, or removal of the
 * installer interface cancels that token. CancelTasks then waits up to two seconds on _slim, which
 * the run sets when it ends, so cancelling usually returns after the run has stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.RoguePlatform.CoreServices;

namespace LANLADOR.AppShell.Services
{
    public class BackgroundInstaller : IBackgroundInstaller
    {
        private readonly IMessenger _messenger;
        private IInstaller _installer;
        private readonly ILogger _logger;

        /// <summary>
        /// Token source of the run in progress, or null between runs; a run clears it only while it
        /// still holds that run's own source, so a newer run's source is not lost.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private List<InstallerPackage> _packages;
        /// <summary>
        /// Invoked after a run completes its loop with no install reporting failure; may be null,
        /// in which case nothing is sent.
        /// </summary>
        private Action _sendNotificationAction;
        /// <summary>
        /// Name of the package being installed, or null when none is; cleared after each package,
        /// on failure and on cancel.
        /// </summary>
        private String _currentPackage;

        /// <summary>
        /// Set by Start and cleared by Stop; checked before each package so Stop also ends a run
        /// between installs.
        /// </summary>
        private bool _running;
        /// <summary>
        /// True while a run is working through packages; ForegroundInstallStarted only cancels when
        /// this is set.
        /// </summary>
        private volatile bool _processing;
        /// <summary>
        /// Reset when a run begins and set in its finally block when it ends, so CancelTasks can
        /// block until the run has finished.
        /// </summary>
        private ManualResetEventSlim _slim;

        /// <summary>
        /// Serializes CancelTasks so concurrent cancel requests do not interleave their cancel and
        /// wait.
        /// </summary>
        private readonly Object _lock;

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messenger"></param>
        /// <param name="logger"></param>
        public BackgroundInstaller(IMessenger messenger, ILogger logger)
        {
            _messenger = messenger;
            _logger = logger;
            _running = false;
            _processing = false;
            _lock = new Object();
            _slim = new ManualResetEventSlim();
            RegisterMessages();
        }

        #region IBackgroundInstaller
        public void Start ()
        {
            // Must be set before the run starts, since ProcessSoftware returns false at once when
            // _running is false.
            _running = true;
            ResetGlobals();
            // Uses packages and the installer saved by an earlier InstallerPackagesFoundMessage.
            ProcessSoftwareSafe();
        }

        public void Stop ()
        {
            // Cleared before cancelling so a run that has not yet observed the token still stops
            // at its next package check.
            _running = false;
            CancelTasks();
        }

        public bool IsRunning
        {
            get { return _running; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Gets the packages and runs ProcessSoftware on them
        /// </summary>
        private void ProcessSoftwareSafe ()
        {
            // Fire and forget: the outer task owns the token source and waits on ProcessSoftware,
            // so its finally block runs only after the installs stop.
            Task.Run(() =>
            {
                var tokenSource = new CancellationTokenSource();
                try
                {
                    if (_slim.IsSet)
                    {
                        _slim.Reset();
                    }
                    _tokenSource = tokenSource;
                    _processing = true;
                    _logger.Information("[BackgroundInstaller] Processing Software");
                    // Wait wraps cancellation and install failures in an AggregateException, so a
                    // cancelled run ends through the catch below, which resets _currentPackage and
                    // _processing.
                    ProcessSoftware(tokenSource.Token).Wait();
                }
                catch (Exception e)
                {
                    _logger.Exception("[BackgroundInstaller] ProcessSoftware catch all tripped.", e);
                    _currentPackage = null;
                    _processing = false;
                }
                finally
                {
                    _slim.Set();
                    Interlocked.CompareExchange(ref _tokenSource, null, tokenSource);
                    tokenSource.Dispose();
                }
            });
        }

        /// <summary>
        /// Main Background Install run method. Runs through packages and processes installs
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private Task<bool> ProcessSoftware (CancellationToken token)
        {
             // The token is also passed to Task.Run, so a cancel before the task starts cancels it
             // without running the body.
             return Task.Run(() =>
            {
                if (!_running)
                    return false;

                if (_packages == null || _packages.Count == 0)
                {
                    _logger.Information("[BackgroundInstaller] Done Processing Software. No Software Available");
                    return false;
                }

                _logger.Information("[BackgroundInstaller] Processing " + _packages.Count + " Items");

                //install packages
                bool result = true;

                foreach (var pkg in _packages)
                {
                    //Checking if Running happens in 2 phase now to make sure that we get proper cancellation
                    //but we leave here to keep that if running gets set to false this returns before fully completing
                    if (!_running)
                    {
                        return false;
                    }
                    //Throw if cancelled to abort install       
                    token.ThrowIfCancellationRequested();

                    // Apps already installed and not marked new are skipped; every other package,
                    // including non-app types, is installed on each run.
                    if (pkg.Type.Equals(PackageType.APP) && pkg.Installed && !pkg.New)
                    {
                        continue;
                    }

                    _currentPackage = pkg.Name;

                    _logger.Information("[BackgroundInstaller] Processing Package. Name = " + (pkg.DisplayName ?? pkg.Name));

                    var installTask = _installer.InstallPackage(pkg, token, true);

                    installTask.Wait();

                    // result stays true only while every install returns true; results true,
                    // false, true leave it false, so no notification is sent.
                    result &= installTask.Result;

                    // A cancel during the install ends the run here, before the next package and
                    // before _currentPackage is cleared.
                    token.ThrowIfCancellationRequested();

                    _currentPackage = null;

                    _logger.Information(String.Format(
                        "[BackgroundInstaller] Done Processing Package. Name = {0} , Success = {1}"
                        , (pkg.DisplayName ?? pkg.Name), installTask.Result));
                }


                // Also runs when every package was skipped, since result starts true.
                if (result && _sendNotificationAction != null)
                {
                    _sendNotificationAction();
                }

                _logger.Information("[BackgroundInstaller] Done Processing Software");
                _processing = false;
                return true;
            }, token);
        }

        private void ForegroundInstallStarted(InstallStartedMessage message)
        {
            // Ignored when no background run is active, as there is nothing to cancel.
            if (!_processing) return;

            _logger.Information("[BackgroundInstaller] Foreground install started, cancelling background tasks.");
            CancelTasks();
        }

        /// <summary>
        /// A new message replaces the previous list and installer; while running, the current run
        /// is cancelled and waited on before a run over the new list starts.
        /// </summary>
        private void SoftwareReceived(InstallerPackagesFoundMessage message)
        {
            //Always save the packages, installer and notification
            _packages = message.Packages;
            _installer = message.Installer;
            _sendNotificationAction = message.SendNotificationAction;

            if (_running)
            {
                //Cancel any existing tasks for good measure
                CancelTasks();


                //if running process the packages, otherwise just save for use at Start() if applicable
                ProcessSoftwareSafe();
            }
        }

        private void InterfaceRemoved(InterfaceRemovedMessage message)
        {
            // Either of these two interface ids cancels any run and drops the installer; any other
            // removed interface is ignored.
            if (message.InterfaceId.Equals("IInstaller") || message.InterfaceId.Equals("IBulkInstaller2"))
            {
                CancelTasks();
                _installer = null;
            }
        }

        /// <summary>
        /// Cancels the current run's token and blocks up to 2000 ms for it to set _slim; if the run
        /// takes longer, this returns anyway and still resets the globals.
        /// </summary>
        private void CancelTasks()
        {
            lock (_lock)
            {
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                    _slim.Wait(2000);
                }
                ResetGlobals();
            }
        }

        /// <summary>
        /// Clears per-run state only; _tokenSource is left for the run itself to clear.
        /// </summary>
        private void ResetGlobals()
        {
            _currentPackage = null;
            _processing = false;
        }

        /// <summary>
        /// Small method for helping manage registering for messages in the constructor/dispose of class
        /// </summary>
        /// <param name="register"></param>
        private void RegisterMessages(bool register = true)
        {
            // The constructor passes the default true; passing false removes all three
            // registrations.
            if (register)
            {
                this._messenger.Register<InstallStartedMessage>(this, ForegroundInstallStarted);
                this._messenger.Register<InstallerPackagesFoundMessage>(this, SoftwareReceived);
                this._messenger.Register<InterfaceRemovedMessage>(this, InterfaceRemoved);
            }
            else
            {
                this._messenger.Unregister<InstallStartedMessage>(this);
                this._messenger.Unregister<InstallerPackagesFoundMessage>(this);
                this._messenger.Unregister<InterfaceRemovedMessage>(this);
            }
        }
    }
}
