/*
 * Opens the limit details screen for a limit, passing its id and loss threshold type as intent
 * extras, with fade-in and fade-out transitions.
 */
namespace Gemini.Utilities {
    using Android.App;
    using Android.Content;
    using Gemini.Activities;
    using Gemini.Models;

    public static class ActivityUtility {

        public static void StartLimitDetailsActivity (Activity activity, Limit limit, ActivityFlags activityFlags = 0) {
            Intent intent = new Intent(activity, typeof(LimitDetailsActivity));
            intent.PutExtra(Limit.PARAM_ID, limit.Id);
            intent.PutExtra(Limit.TYPE, limit.LossThresholdType);

            // SetFlags replaces all flags; the default of 0 sets none.
            intent.SetFlags(activityFlags);

            activity.StartActivity(intent);
            activity.OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
        }
    }
}
