/*
 * Backs the fiber group edit dialog: when a group being saved has no test setups, it asks the user
 * whether to save anyway before the save completes. The dialog fragment supplies SaveData, and
 * SaveTheFiberGroupNow reads OkToContinue right after invoking it, so the delegate must leave that
 * flag reflecting the save outcome. EditFGCaller, the activity that opened the dialog, hosts the
 * confirmation toast and must be set before the user confirms.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight;

using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using Gemini.Views;
using System;

namespace Gemini.ViewModels
{
    public class EditFiberGroupDialogViewModel : ViewModelBase
    {
        public Action SaveData
        {
            get
            {
                return _saveData;
            }
            set
            {
                if (Equals(_saveData, value))
                {
                    return;
                }
                _saveData = value;
                RaisePropertyChanged(nameof(SaveData));
            }
        }

        public bool OkToContinue
        {
            get
            {
                return _okToContinue;
            }
            set
            {
                if (_okToContinue == value)
                {
                    return;
                }
                _okToContinue = value;
                RaisePropertyChanged(nameof(OkToContinue));
            }
        }

        public Activity EditFGCaller
        {
            get
            {
                return _editFGCaller;
            }
            set
            {
                if (Equals(_editFGCaller, value))
                {
                    return;
                }
                _editFGCaller = value;
                RaisePropertyChanged(nameof(EditFGCaller));
            }
        }

        public EditFiberGroupDialogViewModel(ILogger logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Returns true when the group has at least one test setup, and the caller may then save
        /// normally. With zero test setups it shows a cancelable alert on the UI thread and returns
        /// false at once, before the user answers. Save anyway saves later through
        /// SaveTheFiberGroupNow, and Cancel only disposes the builder.
        /// </summary>
        public bool CheckForTestSetups(FiberGroup fiberGroup, bool createFlag, EditFiberGroupDialogFragment context)
        {
            if (fiberGroup.TestSetups.Count > 0) return true;

            Android.App.AlertDialog.Builder alert = new AlertDialog.Builder(context.Activity);
            alert.SetTitle(context.Resources.GetText(Resource.String.fg_with_no_test_setups_title));
            alert.SetMessage(context.Resources.GetText(Resource.String.fg_with_no_test_setups_savekeep_dialog_msg)).SetCancelable(true);

            alert.SetPositiveButton(context.Resources.GetText(Resource.String.save_anyway_dbox_btn), (senderAlert, args) =>
            {
                // The save and any dismissal run on the fragment activity's UI thread, because
                // they touch the dialog fragment and show toasts.
                context.Activity.RunOnUiThread(() =>
                {
                    SaveTheFiberGroupNow(context);

                    alert.Dispose();

                    // After a successful save, OkToContinue holds the RunDismissed result; after a
                    // failed save it is still false from SaveData. Only when it is true is the
                    // edit dialog dismissed and a toast naming the group shown. createFlag picks
                    // the saved text for a new group and edit_saved for an existing one.
                    if (OkToContinue)
                    {
                        alert.Dispose();
                        context?.Dismiss();
                        CustomToastView toast = new CustomToastView(EditFGCaller);
                        toast.Show(EditFGCaller.Resources.GetString(createFlag ? Resource.String.saved : Resource.String.edit_saved), fiberGroup.Name);
                    }
                });
            });
            alert.SetNegativeButton(context.Resources.GetText(Resource.String.cancel_dbox_btn), (senderAlert, args) =>
            {
                alert.Dispose();
            });

            context.Activity.RunOnUiThread(() => { alert.Create().Show(); });

            return false;
        }

        /// <summary>
        /// A null SaveData is skipped, which leaves OkToContinue unchanged. If the flag is false
        /// after the call, the edit-failed toast is shown and the method stops. Otherwise the flag
        /// is overwritten with the fragment's RunDismissed result, and that decides whether the
        /// alert callback finishes up.
        /// </summary>
        private void SaveTheFiberGroupNow(EditFiberGroupDialogFragment context)
        {
            SaveData?.Invoke();

            if (!OkToContinue)
            {
                Toast.MakeText(context.Activity, context.Resources.GetString(Resource.String.tos_edit_failed), ToastLength.Short).Show();
                return;
            }
            if (context != null)
            {
                OkToContinue = context.RunDismissed();
            }
        }


        private void ShowGuidanceToUser(FiberGroup fiberGroup, bool createFlag, EditFiberGroupDialogFragment context)
        {
            Android.App.AlertDialog.Builder alert2 = new AlertDialog.Builder(context.Activity);
            alert2.SetMessage(context.Resources.GetText(Resource.String.fg_with_no_test_setups_savekeep_dialog_msg2)).SetCancelable(true);
            alert2.SetPositiveButton(context.Resources.GetText(Resource.String.okay_btn_txt), (senderAlert2, args2) =>
            {
                alert2.Dispose();

                context?.Dismiss();
                CustomToastView toast = new CustomToastView(EditFGCaller);
                toast.Show(EditFGCaller.Resources.GetString(createFlag ? Resource.String.saved : Resource.String.edit_saved), fiberGroup.Name);
            });

            context?.Dismiss();
            EditFGCaller.RunOnUiThread(() => { alert2.Create().Show(); });
        }

        #region Private Fields

        private ILogger _logger;

        private Action _saveData;
        private bool _okToContinue;
        private Activity _editFGCaller;

        #endregion
    }
}
