/*
 * Every override of the Android account authenticator returns null. That covers the
 * Bundle-returning requests (add account, confirm credentials, edit properties, update
 * credentials, auth token, features) and the token label. AuthenticatorService creates one
 * instance when it starts and hands the instance's binder to the system account framework, which
 * sends account requests here.
 */
using Android.Accounts;
using Android.Content;
using Android.OS;

namespace LANLADOR.AppShell.Services.Android
{
    /// <summary>
    /// Xamarin.Android Authenticator, example:
    /// https://github.com/codepath/android_guides/wiki/Managing-User-Accounts-with-AccountManager
    /// </summary>
    public class Authenticator : AbstractAccountAuthenticator
    {
        Context _context;

        /// <summary>
        /// The context is also passed to the base constructor, which builds the binder that
        /// AuthenticatorService returns from OnBind.
        /// </summary>
        public Authenticator(Context context) : base(context)
        {
            _context = context;
        }

        public override Bundle EditProperties(AccountAuthenticatorResponse response, string accountType)
        {
            return null;
        }

        public override Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options)
        {
            return null;
        }

        public override Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Account account, Bundle options)
        {
            return null;
        }

        public override Bundle GetAuthToken(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options)
        {   
            return null;
        }

        public override string GetAuthTokenLabel(string authTokenType)
        {
            return null;
        }

        public override Bundle UpdateCredentials(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options)
        {
            return null;
        }

        public override Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features)
        {
            return null;
        }
    }
}
