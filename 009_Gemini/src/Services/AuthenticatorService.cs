/*
 * Exposes the account authenticator to the system: the attributes register the service under the
 * account-authenticator intent with its @xml/authenticator description, OnCreate builds the
 * Authenticator, and OnBind returns its binder, relying on Android calling OnCreate first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Gemini.Services
{
    [Service(Name = "com.lanlador.gemini.AuthenticatorService")]
    [IntentFilter(new[] { "android.accounts.AccountAuthenticator" })]
    [MetaData("android.accounts.AccountAuthenticator", Resource = "@xml/authenticator")]
    public class AuthenticatorService : Service
    {
        private Authenticator _authenticator;

        public override void OnCreate()
        {
            base.OnCreate();
            _authenticator = new Authenticator(this);
        }

        public override IBinder OnBind(Intent intent)
        {
            return _authenticator.IBinder;
        }
    }
}
