/*
 * Provides the account authenticator object that the Android account manager reaches through the
 * binder AuthenticatorService returns; it stores the context it was built with and passes the same
 * context to the base class.
 */
using System;
using Android.Accounts;
using Android.Content;
using Android.OS;

namespace Gemini.Services
{
    public class Authenticator : AbstractAccountAuthenticator
    {
        Context mContext;

        /// <summary>
        /// The base class takes the context, and its IBinder property is what AuthenticatorService
        /// hands out from OnBind.
        /// </summary>
        public Authenticator(Context context) : base(context)
        {
            mContext = context;
        }

        public override Bundle EditProperties(AccountAuthenticatorResponse response, string accountType)
        {
            throw new NotImplementedException();
        }

        public override Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options)
        {
            throw new NotImplementedException();
        }

        public override Bundle ConfirmCredentials(AccountAuthenticatorResponse response, global::Android.Accounts.Account account, Bundle options)
        {
            throw new NotImplementedException();
        }

        public override Bundle GetAuthToken(AccountAuthenticatorResponse response, global::Android.Accounts.Account account, string authTokenType, Bundle options)
        {
            throw new NotImplementedException();
        }

        public override string GetAuthTokenLabel(string authTokenType)
        {
            throw new NotImplementedException();
        }

        public override Bundle UpdateCredentials(AccountAuthenticatorResponse response, global::Android.Accounts.Account account, string authTokenType, Bundle options)
        {
            throw new NotImplementedException();
        }

        public override Bundle HasFeatures(AccountAuthenticatorResponse response, global::Android.Accounts.Account account, string[] features)
        {
            throw new NotImplementedException();
        }
    }
}
