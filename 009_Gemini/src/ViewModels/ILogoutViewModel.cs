/*
 * Logout checks that ask, from an activity, whether a sync should happen before logging out.
 */
using System.Threading.Tasks;
using Android.App;
namespace Gemini.ViewModels
{
	public interface ILogoutViewModel
	{
		Task<bool> VerifySyncBeforeLogout(Android.App.Activity activity);
		Task<bool> ShowSyncOnLogoutDialog(Android.App.Activity activity);
	}
}
