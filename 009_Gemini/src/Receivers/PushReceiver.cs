using System;
using Android.App;
using Android.Content;
using AtdSerializer;
using CommonServiceLocator;
using Gemini.DependencyInjection;
using Gemini.Services;
using Gemini.Shared.Services;

namespace Gemini.Receivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
	//Below is the intent filter required to bypass the broadcast receiver priority. 
	//This is a known PUSHY bug as the Google play services broadcast receiver takes priority.
	[IntentFilter(new[] { "pushy.me" })] 
    public class PushReceiver : BroadcastReceiver
    {
        // Every instance runs the bootstrapper, so services are registered even when the receiver
        // starts the process on its own.
        public PushReceiver()
        {
            Console.WriteLine(String.Format("BootstrapperDebug {0}.PushReceiver about to call BootStrapper.Runat {1}   [E]", GetType(), DateTime.Now));
            new Bootstrapper().Run();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var pushNotificationService = ServiceLocator.Current.GetInstance<IPushNotificationService>();

            // Messages are ignored unless Pushy is the active handler, so a notification is never
            // shown by the wrong service.
            if (pushNotificationService.Handler != NotificationHandler.PushyMe)
            {
                LANLADOR.Foundation.Common.Logger.GetLogger().Log("PushReceiver.OnReceive() PushyService received a notification with wrong handler: {0}", pushNotificationService.Handler);
                return;
            }

			Console.WriteLine("Received Pushy push message");
			// A push with no extras is ignored; no sync runs for it.
			if (intent != null && intent.Extras != null)
			{
				var syncAdapter = SimpleDI.Instance.Get<SyncAdapter>();

				var projectUid = intent.Extras.GetString("projectUid");
				var projectName = intent.Extras.GetString("projectName");
				var projectAction = intent.Extras.GetString("projectAction");
	
                // Declared before assignment so the lambda can unsubscribe itself; it runs once,
                // on the first SyncStop.
                SyncAdapter.SynchEventHandler OnMessageReceivedSync = null;
				OnMessageReceivedSync = () =>
				{
                    try
						{                        
						// Unsubscribed first so later syncs do not show this notification again.
						syncAdapter.SyncStop -= OnMessageReceivedSync;
                        Console.WriteLine(String.Format("Received Pushy push message for project: {0}, uid: {1}", projectName, projectUid));

                        // The notification is shown only after sync stops, so the project data it
                        // points to is already local.
                        pushNotificationService.ShowNotification(projectAction, projectUid, projectName);
					}
                    catch (Exception e)
					{
                        LANLADOR.Foundation.Common.Logger.GetLogger().Log("PushReceiver.OnReceive() Error creating notification={0}", e);
					}
				};

				try
				{
					// Subscribed before Sync starts so a fast sync cannot finish before the
					// handler is attached.
					syncAdapter.SyncStop += OnMessageReceivedSync;
					var _accountService = SimpleDI.Instance.Get<IAccountService>();
					_accountService.Sync(false);
				}
				catch (Exception e)
				{
					LANLADOR.Foundation.Common.Logger.GetLogger().Log("Error during sync={0}", e);
				}
        }
    }
    }
}
