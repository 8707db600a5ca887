using LANLADOR.Foundation.Common;
using Android.App;
using CommonServiceLocator;
using Firebase.Iid;
using System;
using Gemini.Client;
using Gemini.Shared;
using Gemini.Shared.Services;

namespace Gemini.Services
{
    /// <summary>
    /// Runs the Bootstrapper in its constructor because Android can start this service before any
    /// activity has set up the service locator.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        public MyFirebaseIIDService()
        {
            new Bootstrapper().Run();
        }

        // Ignored unless the active push handler is FCM, so a token refresh does not register the
        // device under another handler.
        public override void OnTokenRefresh()
        {
            var pushNotificationService = ServiceLocator.Current.GetInstance<IPushNotificationService>();
            if(pushNotificationService.Handler != NotificationHandler.FCM)
            {
                Logger.GetLogger().Log($"[MyFirebaseIIDService.OnTokenRefresh()] {nameof(MyFirebaseIIDService)} received a new token with wrong handler: {pushNotificationService.Handler}");
                return;
            }
            
            // Firebase will sometimes trigger this when opening the app even if the token hasn't changed
            // so there are a lot of these Logger statements
            string token = FirebaseInstanceId.Instance.Token;
            Logger.GetLogger().Log("Registering device for FCM - Token: " + token);
            // Always yields Gcm because of the check above, and the backend expects "gcm" for FCM.
            var handlerType = pushNotificationService.Handler == NotificationHandler.FCM ? NotificationHandler.GCM : pushNotificationService.Handler;  // Miteto understands gcm as 'fcm'
            ServiceLocator.Current.GetInstance<IGalaxyClient>().Register(token, $"{handlerType}".ToLower());
        }
    }
}
