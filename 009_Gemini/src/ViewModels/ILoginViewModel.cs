/*
 * Login view model contract that handles failed auto-login and failed notification registration,
 * toggles login UI visibility, and restores credentials. It also switches between
 * per-organisation-and-user and default local databases, and can prompt to copy offline data with
 * optional follow-up actions.
 */
using System;
using Android.App;
using Android.Content;
namespace Gemini.ViewModels
{
	public interface ILoginViewModel
	{
		void HandleFailedAutoLogin(Activity activity);
		void HandleFailedRegisterForNotifications(Activity activity);
		bool LoginUiVisible { get; set; }
		void RestoreCredentials();
		void ShowLoginPage(Context context);
		bool SetLocalDatabase(Android.Content.Context context, string orgId, string userId, bool copyOfflineData);
		bool SetDatabaseToDefault(Android.Content.Context context);
		void PromptForOffLineCopy(Android.Content.Context context, string orgId, string userId, Action postSyncAction=null, Action postTapActionNone=null);
	}
}
