// Stands in for the push SDK's Pushy class (the part 012's bindings lack): the device token is made here, once,
// and kept in the app's preferences ("pushy"), as the SDK keeps the token its server hands out; whether
// notifications are on is kept beside it. Pushes reach the app as "pushy.me" broadcasts (the host's broadcast
// command).
using System;
using Android.Content;
using ME.Pushy.Sdk.Util.Exceptions;

namespace ME.Pushy.Sdk
{
    public static class Pushy
    {
        private const string Preferences = "pushy";
        private const string TokenKey = "token";
        private const string EnabledKey = "notificationsEnabled";

        private static ISharedPreferences Store(Context context)
        {
            if (context == null)
                throw new PushyException("No context: the app is not running.");
            return context.GetSharedPreferences(Preferences, FileCreationMode.Private);
        }

        /// <summary>Starts listening for pushes (the broadcasts the host sends).</summary>
        public static void Listen(Context context)
        {
            Store(context);
        }

        /// <summary>The device token: made on the first call (32 hex digits) and kept.</summary>
        public static string Register(Context context)
        {
            ISharedPreferences store = Store(context);
            string token = store.GetString(TokenKey, null);
            if (token == null)
            {
                token = Guid.NewGuid().ToString("N");
                store.Edit().PutString(TokenKey, token).PutBoolean(EnabledKey, true).Commit();
            }
            return token;
        }

        public static bool IsRegistered(Context context)
        {
            return Store(context).GetString(TokenKey, null) != null;
        }

        public static void ToggleNotifications(bool value, Context context)
        {
            Store(context).Edit().PutBoolean(EnabledKey, value).Commit();
        }
    }
}

namespace ME.Pushy.Sdk.Util.Exceptions
{
    public class PushyException : Java.Lang.Exception
    {
        public PushyException(string message) : base(message)
        {
        }
    }
}
