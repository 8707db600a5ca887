// Stands in for the Xamarin.Firebase bindings (app, instance id, messaging). There are no Google services on
// the host: the app initialises, but no instance-id token ever arrives and no message is received.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private FirebaseApp()
        {
        }

        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            return Instance ?? (Instance = new FirebaseApp());
        }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>Never known here: Google's servers hand it out.</summary>
        public string Token
        {
            get { return null; }
        }

        public void DeleteInstanceId()
        {
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
