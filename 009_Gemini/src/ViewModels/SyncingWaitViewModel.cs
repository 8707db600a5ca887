/*
 * Runs an upload-only sync before logout and waits on a background task until the sync adapter
 * reports stop or failure, or the user cancels. Handlers are attached only for the length of one
 * StartTheSyncBeforeLogout call. They share the recorded exception and the wait handle with the
 * waiting task. The call returns true only when no exception was recorded.
 */
using GalaSoft.MvvmLight;
using System;
using System.Threading.Tasks;
using Gemini.Services;
using Gemini.DialogFragments;
using Gemini.DependencyInjection;
using System.Threading;

namespace Gemini.ViewModels
{
    public class SyncingWaitViewModel : ViewModelBase
    {
        const string TAG = "SyncingWaitViewModel";
        SyncAdapter _syncAdapter;
        IAccountService _accountService;
        ILogger _logger;
        /// <summary>
        /// Null means success. Set by SyncFailed or CancelLogout.
        /// </summary>
        Exception ex;
        /// <summary>
        /// Created fresh for each call. Any Set releases the single WaitOne and resets
        /// automatically.
        /// </summary>
        AutoResetEvent _syncDone;

        public SyncingWaitViewModel(SyncingWaitFragment view)
        {
            _syncAdapter = SimpleDI.Instance.Get<SyncAdapter>();
            _accountService = SimpleDI.Instance.Get<IAccountService>();
            _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
        }

        public async Task<bool> StartTheSyncBeforeLogout()
        {
            _syncDone = new AutoResetEvent(false);
            ex = null;
            var accountService = _accountService as AccountService;

            // Any other account service implementation returns false without starting a sync.
            if (accountService == null)
                return false;

            // Handlers are attached before the upload starts, so an early stop or failure event is
            // not missed.
            RegisterHandlers();

            // The blocking WaitOne runs on a thread-pool thread, so the caller's thread stays free
            // while waiting.
            await Task.Run(() =>
            {
                SyncServiceHelper.OnlyUpload(accountService.CurrentAccount);
                _syncDone.WaitOne();
            });

            UnRegisterHandlers();

            return ex == null;

        }


        void RegisterHandlers()
        {
            _syncAdapter.SyncStart += SyncStart;
            _syncAdapter.SyncStop += SyncStop;
            _syncAdapter.SyncFailed += SyncFailed;
        }


        void UnRegisterHandlers()
        {
            _syncAdapter.SyncStart -= SyncStart;
            _syncAdapter.SyncStop -= SyncStop;
            _syncAdapter.SyncFailed -= SyncFailed;
        }

        /// <summary>
        /// The exception is recorded before the event is set, so the waiting call returns false.
        /// Only the wait is released; nothing here halts the upload itself.
        /// </summary>
        public void CancelLogout()
        {
            ex = new Exception("User cancelled logout.");
            _syncDone.Set();
        }

        void SyncFailed(Exception e)
        {
            _logger.Error($"SyncingWaitViewModel::SyncFailed - {e.Message}");
            ex = e;
            _syncDone.Set();
        }

        void SyncStart()
        {
            _logger.Debug($"SyncingWaitViewModel::SyncStart");
        }

        /// <summary>
        /// A stop without a preceding failure leaves the exception null, so the call returns true.
        /// After a failure, the recorded exception is kept.
        /// </summary>
        void SyncStop()
        {
            _logger.Debug($"SyncingWaitViewModel::SyncStop");
            _syncDone.Set();
        }


    }
}
