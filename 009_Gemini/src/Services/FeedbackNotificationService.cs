using Android.App;
using Android.Widget;

namespace Gemini.Services
{
	/// <summary>
	/// Shows feedback to the user as a short toast.
	/// </summary>
	public class FeedbackNotificationService : IFeedbackNotificationService
	{
		public void Show(string text)
		{
			Toast.MakeText(Application.Context, text, ToastLength.Short).Show();
		}
	}
}
