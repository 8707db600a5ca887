// Stands in for Mono.Android's Android.Preferences.PreferenceManager: the app's default preferences, the
// shared preferences named "<package>_preferences", as on Android.
using Android.Content;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
        }
    }
}
