/*
 * Exposes the Authenticator to Android's account framework. The Service, IntentFilter and MetaData
 * attributes register this service for the account-authenticator action, with its settings in the
 * authenticator XML resource, and OnBind returns the authenticator's binder.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// Xamarin.Android AuthenticatorService, example:
    /// https://github.com/codepath/android_guides/wiki/Managing-User-Accounts-with-AccountManager
    /// </summary>
    [Service]
    [IntentFilter(new[] { "android.accounts.AccountAuthenticator" })]
    [MetaData("android.accounts.AccountAuthenticator", Resource = "@xml/authenticator")]
    public class AuthenticatorService : Service
    {
        private Authenticator _authenticator;

        public override void OnCreate()
        {
            base.OnCreate();
            // Android calls OnCreate before OnBind, so the authenticator exists by the time its
            // binder is requested.
            _authenticator = new Authenticator(this);
        }

        public override IBinder OnBind(Intent intent)
        {
            return _authenticator.IBinder;
        }
    }
}
