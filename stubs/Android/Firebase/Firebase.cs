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
        private FirebaseApp(FirebaseOptions options)
        {
            Options = options;
        }

        public static FirebaseApp Instance { get; private set; }

        public FirebaseOptions Options { get; }

        public static FirebaseApp InitializeApp(Context context)
        {
            return Instance ?? (Instance = new FirebaseApp(null));
        }

        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            // Once an app exists, this returns it and drops the new options. Firebase on Android
            // instead throws IllegalStateException when the default app is initialised a second
            // time.
            return Instance ?? (Instance = new FirebaseApp(options));
        }

        /// <summary>The apps initialised so far (the default one, once it is).</summary>
        public static IList<FirebaseApp> GetApps(Context context)
        {
            return Instance == null ? new List<FirebaseApp>() : new List<FirebaseApp> { Instance };
        }
    }

    public sealed class FirebaseOptions : Java.Lang.Object
    {
        private FirebaseOptions(string applicationId, string gcmSenderId)
        {
            ApplicationId = applicationId;
            GcmSenderId = gcmSenderId;
        }

        public string ApplicationId { get; }

        public string GcmSenderId { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private string _applicationId;
            private string _gcmSenderId;

            public Builder SetApplicationId(string applicationId)
            {
                _applicationId = applicationId;
                return this;
            }

            public Builder SetGcmSenderId(string gcmSenderId)
            {
                _gcmSenderId = gcmSenderId;
                return this;
            }

            public FirebaseOptions Build()
            {
                return new FirebaseOptions(_applicationId, _gcmSenderId);
            }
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

        /// <summary>
        /// This does nothing here, whereas the real call deletes the instance id and its token on
        /// Google's servers.
        /// </summary>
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
