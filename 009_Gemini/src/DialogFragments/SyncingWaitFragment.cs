/*
 * Shows an indeterminate spinner while a sync runs before logout, and turns every cancel path into
 * a call to the view model's CancelLogout. The Back key goes through OnCancel, and the Cancel
 * button calls CancelLogout and then Dismiss. _viewModel is assigned only in
 * StartSyncingBeforeLogoutAsync, so that method must run before any cancel can reach CancelLogout.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Gemini.Fragments.DialogFragments;
using Gemini.ViewModels;

namespace Gemini.DialogFragments
{
	public class SyncingWaitFragment : BaseDialogFragment
	{
		#region Members

		private SyncingWaitViewModel _viewModel;
		#endregion

		#region View Events

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var builder = new ProgressDialog(this.Activity);
			builder.SetMessage(this.Resources.GetString(Resource.String.common_pleaseWait));
			builder.SetTitle(Resource.String.common_syncIndicator);
			builder.SetProgressStyle(ProgressDialogStyle.Spinner);
			builder.Indeterminate = true;
			builder.SetCancelable(true);
			// Touches outside the dialog do not cancel it, so only Back or the Cancel button stop
			// the wait.
			builder.SetCanceledOnTouchOutside(false);
			builder.SetButton(this.Resources.GetString(Resource.String.common_cancel), delegate
			{
				this.CancelLogout();
				this.Dismiss();
			});
			return builder;
		}

		public override void OnCancel(IDialogInterface dialog)
		{
			// Back press cancels the dialog; stop the pending logout as well.
			this.CancelLogout();
			base.OnCancel(dialog);
		}
		#endregion

		#region Public Methods

		public async Task<bool> StartSyncingBeforeLogoutAsync()
		{
			_viewModel = new SyncingWaitViewModel(this);
			return await _viewModel.StartTheSyncBeforeLogout();
		}

		public void CancelLogout()
		{
			_viewModel.CancelLogout();
		}
		#endregion
	}
}
