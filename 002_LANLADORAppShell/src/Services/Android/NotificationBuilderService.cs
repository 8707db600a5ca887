/*
 * Posts Android notifications for remote push messages and for local events. The public
 * SendNotification overloads build a content PendingIntent and pass it to a private overload: an
 * activity launch for push messages, or a broadcast for a page key. The private overload holds a
 * wake lock, creates the notification channel on newer Android versions and posts the
 * notification. When other notifications are already shown, it also posts a group summary. The app
 * label read in the Context setter names the channel, the group and the summary tag.
 */
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels;
using Android.Content;
using Android.OS;
using Android.Service.Notification;
using Android.Support.V4.App;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using System;
using static Android.App.Notification;

using App = Android.App;
using Resource = LANLADOR.AppShell.Views.Android.Resource;

namespace LANLADOR.AppShell.Services.Android
{
    public class NotificationBuilderService : INotificationBuilderService
    {
        private Context _context = null;
        private static PowerManager.WakeLock sWakeLock;
        private string _appName;
        private string _groupSummaryKey;
        private readonly Interfaces.ILogger _logger;

        public Context Context
        {
            // The app name comes from the application label, and the summary tag is built from it;
            // for example, label "Shell" gives "Shell_group_key".
            set
            {
                _context = value;
                _appName = _context.ApplicationInfo.LoadLabel(_context.PackageManager);
                _groupSummaryKey = string.Format(@"{0}_group_key", _appName);
            }
        }

        /// <summary>
        /// The MvvmLight container uses this constructor; it takes the context from
        /// IActiveContextService and keeps the logger.
        /// </summary>
        [PreferredConstructor]
        public NotificationBuilderService(IActiveContextService activeContextService
                                         , Interfaces.ILogger logger)
        {
            this._logger = logger;
            this.Context = activeContextService.GetCurrentContext();
        }

        /// <summary>
        /// A service built this way, including through Init, has no logger, so its trace messages
        /// go to the console.
        /// </summary>
        public NotificationBuilderService(Context context)
        {
            this.Context = context;
        }

        public static NotificationBuilderService Init(Context context)
        {
            return new NotificationBuilderService(context);
        }

        public void SendNotification(AppCore.RemoteNotificationMessage message)
        {
            var title = ConstructTitle(message);
            var content = ConstructContent(message);

            var launchIntent = App.Application.Context.PackageManager.GetLaunchIntentForPackage(App.Application.Context.PackageName);
            var iconResource = Resource.Drawable.logo;
            // The launched activity receives a "Notification" string array holding the project
            // uid, project name and action name, in that order.
            launchIntent.PutExtra("Notification", new string[] { message.ProjectUid, message.ProjectName, Enum.GetName(typeof(RemoteNotificationAction), message.Action) });
            launchIntent.AddFlags(ActivityFlags.ClearTop);
            // A random request code keeps each PendingIntent distinct, so UpdateCurrent does not
            // overwrite the extras of an earlier notification's intent.
            var pendingIntent = App.PendingIntent.GetActivity(App.Application.Context, Guid.NewGuid().GetHashCode(), launchIntent, App.PendingIntentFlags.UpdateCurrent);

            SendNotification(title, content, null, pendingIntent, iconResource);
        }

        public void SendNotification(string title, string content, int? number = null, string pageKey = null)
        {
            App.PendingIntent intent = null;
            int? icon = null;

            if (pageKey != null)
            {
                var broadcastIntentFilter = new Intent("lanlador.local.notifications");
                // The page key is stored under the full type name of PageKey, next to the package
                // name.
                broadcastIntentFilter.PutExtra(typeof(PageKey).ToString(), pageKey);
                broadcastIntentFilter.PutExtra("app.package.name", _context.PackageName);

                intent = App.PendingIntent.GetBroadcast(
                   App.Application.Context, Guid.NewGuid().GetHashCode(), broadcastIntentFilter, App.PendingIntentFlags.UpdateCurrent);

                // Only the installer page gets its own icon; otherwise the icon stays null and
                // GenerateBuilder falls back to the default icon. Without a page key the
                // notification has no content intent.
                if (pageKey.Equals(PageKey.InstallerPageURL))
                {
                    icon = Resource.Drawable.aflpackage;
                }
            }

            SendNotification(title, content, number, intent, icon);
        }
        private void SendNotification(string title, string content = null, int? number = null, App.PendingIntent intent = null, int? icon = null)
        {
            WriteToLogOrConsole(">>SendNotification");

            var manager = _context.GetSystemService("notification") as App.NotificationManager;
            // Active notifications are read before posting, so the summary count below can add one
            // for the new notification; below Android M the list is empty and no summary is
            // posted.
            var notificationListManager = Build.VERSION.SdkInt >= BuildVersionCodes.M ? manager.GetActiveNotifications() : new StatusBarNotification[] { };
            PowerManager pm = (PowerManager)PowerManager.FromContext(_context);
            var wakeLock = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, "WakeLockTag");
            // Each call takes its own wake lock, and it is released even if posting throws.
            wakeLock.Acquire();
            try
            {

            // A null title becomes "Notification"; null content stays null.
            if (title == null)
                title = "Notification";

            var builder = GenerateBuilder(title, content, number, intent, icon);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // The channel id and name are both the app name, and this runs on every call on
                // Android O and later.
                var channel = new App.NotificationChannel(_appName, _appName, App.NotificationImportance.Max);
                manager.CreateNotificationChannel(channel);
            }

            // A fresh GUID tag with id 1 keeps every notification separate instead of replacing
            // the previous one.
            manager.Notify(Guid.NewGuid().ToString(), 1, builder.Build());

            // Adds group summary to <N> active notifications
            if (notificationListManager.Length >= 1 && Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                WriteToLogOrConsole($"Creating notification summary. {notificationListManager.Length} Active notifications");
                var summaryTitle = $"{notificationListManager.Length + 1} {Translations.RemotePushNotificationGroupMessageTitle}";
                var summaryBuilder = GenerateBuilder(_appName, summaryTitle, number, intent, icon);
                summaryBuilder.SetGroupSummary(true);

                // The count includes the new notification: with 2 already active, the summary
                // reads "3 " plus the group title text. Because the summary tag is fixed, each new
                // summary replaces the last one.
                manager.Notify(_groupSummaryKey, 1, summaryBuilder.Build());
            }

            }
            finally
            {
                wakeLock.Release();
            }
            WriteToLogOrConsole("<<SendNotification");
        }

        private NotificationCompat.Builder GenerateBuilder(string title, string content = null,
                                                           int? number = null, App.PendingIntent intent = null, int? icon = null)
        {
            // Every notification auto-cancels on tap and is public on the lock screen. It joins
            // the app-name group, shows the given number or 0, and plays the default sound and
            // vibration at maximum priority.
            var builder = new NotificationCompat.Builder(_context)
                .SetSmallIcon(icon ?? Resource.Drawable.icon)
                .SetTicker(title)
                .SetAutoCancel(true)
                .SetVisibility(VisibilityPublic)
                .SetGroup(_appName)
                .SetContentTitle(title)
                .SetContentText(content)
                .SetNumber(number ?? 0)
                .SetDefaults(DefaultSound | DefaultVibrate)
                .SetContentIntent(intent)
                .SetPriority((int)App.NotificationPriority.Max);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                builder.SetChannelId(_appName);

            return builder;
        }

        private string ConstructTitle(AppCore.RemoteNotificationMessage message)
        {
            // Gives "<app name> - <type name>"; Enum.GetName returns null for a value not defined
            // in the enum, which interpolates as empty.
            var typeString = Enum.GetName(typeof(RemoteNotificationType), message.NotificationType);
            var title = $"{_appName} - {typeString}";
            return title;
        }

        private string ConstructContent(AppCore.RemoteNotificationMessage message)
        {
            string retVal = "";

            var actionString = Enum.GetName(typeof(RemoteNotificationAction), message.Action);

            // Project and post-installation messages show the project name, and organization
            // messages show the organization id; any other type yields an empty string.
            switch (message.NotificationType)
            {
                case RemoteNotificationType.Project:
                    retVal = $"{message.ProjectName} - {actionString}";
                    break;
                case RemoteNotificationType.Organization:
                    retVal = $"{message.OrganizationId} - {actionString}";
                    break;
                case RemoteNotificationType.PostInstallation:
                    retVal = $"{message.ProjectName} - {actionString}";
                    break;
            }

            return retVal;
        }

        private void WriteToLogOrConsole(string message)
        {
            if (message == null) return;
            if (this._logger == null)
            {
                System.Console.WriteLine(message);
                return;
            }

            this._logger.Information(message);
        }
    }
}
