/*
 * Decides before logout whether local changes should be synced, and runs that sync behind a
 * waiting dialog. VerifySyncBeforeLogout answers through a TaskCompletionSource: false when the
 * local database is unchanged, a dialog choice when sync on logout is turned off, and true
 * otherwise. ShowSyncOnLogoutDialog then performs the sync.
 */
using System.Threading.Tasks;
using Android.Preferences;
using LANLADOR.Foundation.Common;
using Gemini.DialogFragments;
using Gemini.Services;
using Gemini.Shared;
using Android.App;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;

namespace Gemini.ViewModels
{
    public class LogoutViewModel : GeminiViewModelBase, ILogoutViewModel
    {
        private readonly ILogger _logger;
        private readonly IPreferencesService _prefService;

        public LogoutViewModel(ILogger logger, CloudConnectionStateService cloudConnectionStateService, IPreferencesService prefService)
        {
            _logger = logger;
            _prefService = prefService;
        }

        public Task<bool> VerifySyncBeforeLogout(Activity activity)
        {
            // Two branches complete the task before returning and the third completes it later
            // from a dialog button, so the returned task may still be pending when the method
            // returns.
            var tcs = new TaskCompletionSource<bool>();

            // A missing PREF_KEY_LOCAL_DB_CHANGED counts as changed, because the default passed
            // here is true.
            if (!_prefService.GetBool(PreferencesService.PREF_KEY_LOCAL_DB_CHANGED, true)) //local db didn't change no need to prompt/save/sync
            {
                tcs.SetResult(false);
            }
            else if (!PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean("pref_sync_on_logout", true)) //local db changed, have to prompt to so they can save/discard or cancel logout
            {
                var dialog = new SaveDontSaveCancelDialogFragment
                {
                    Message = activity.Resources.GetString(Resource.String.logout_description),
                    Title = activity.Resources.GetString(Resource.String.unsaved_data_title)
                };

                // Save completes the task with true and Don't save with false; Cancelled sets no
                // result, so only these two handlers complete the task.
                dialog.Saved += new SaveDontSaveCancelDialogFragment.ConfirmOrCancelEventHandler(() =>
                {
                    tcs.SetResult(true);
                });

                dialog.DontSave += new SaveDontSaveCancelDialogFragment.ConfirmOrCancelEventHandler(() =>
                {
                    tcs.SetResult(false);
                });

                dialog.Cancelled += new SaveDontSaveCancelDialogFragment.ConfirmOrCancelEventHandler(() =>
                {
                    dialog.Dismiss();
                });

                dialog.Show(activity.FragmentManager, "SaveDontSaveDataFragment");
            }
            else
            {
                // Sync on logout is enabled, which is also the default when the setting is
                // missing, so the caller is told to sync without asking.
                tcs.SetResult(true);
            }

            return tcs.Task;
        }

        public async Task<bool> ShowSyncOnLogoutDialog(Activity activity)
        {
            var syncingDialog = new SyncingWaitFragment();
            syncingDialog.Show(activity.FragmentManager, "syncbeforelogout");

            // The waiting dialog stays up until the sync reports its result, and is dismissed
            // before that result is returned.
            var success = await syncingDialog.StartSyncingBeforeLogoutAsync();

            syncingDialog.Dismiss();

            return success;
        }

        private void KillActiveSync()
        {
            _logger.Debug("{0}KillActiveSync about to kill the  sync with miteTo.", new object[] { GetType() });
        }
    }
}
