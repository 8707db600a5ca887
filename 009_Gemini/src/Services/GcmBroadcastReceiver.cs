using Android.App;
using Android.Content;
using Gcm.Client;

namespace Gemini.Services
{
    /* 
     * Configures default Android GCM BroadCast reciever with binding
     * for Galaxy's notification service.
     * @see LANLADOR.Foundation.Droid.Services.GcmBroadcastReceiver
     */
    [BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new string[] { "@PACKAGE_NAME@" })]
    public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<NotificationService>
    {
        // Need all the app's GCM SenderIds here... even tho we are only using the Foundation 
        // App's SenderId.
        // For some odd reason the GCM Receiver requires all the SenderIds which the application
        // (currently) can use, but then Registers only the first one for GCM Handling.  ( :( )
        public static string[] SenderIds { get { return new string[] { GalaxyEnvironment.GalaxyGcmId }; } set { _senderIds = value; } }

        // The getter always builds a fresh array from GalaxyGcmId and ignores this field, so
        // values assigned through the setter are never returned.
        private static string[] _senderIds = { GalaxyEnvironment.GalaxyGcmId };
    }
}
