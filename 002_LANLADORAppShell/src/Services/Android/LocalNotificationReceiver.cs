/*
 * Handles in-app local-notification broadcasts and turns them into page navigation. Android
 * creates the receiver through the parameterless constructor, which resolves its services from the
 * service locator. Only intents whose package-name extra matches this app's package are acted on.
 * The target page key is read from an extra named after the PageKey type.
 */
using System;
using Android.App;
using Android.Content;
using CommonServiceLocator;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services.Android
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { FILTER })]
    public class LocalNotificationReceiver : BroadcastReceiver
    {
        // Action string the IntentFilter subscribes to, and the one senders must use to reach this
        // receiver.
        public const string FILTER = "lanlador.local.notifications";
        // Extra key that must carry the sending app's package name for the intent to be accepted.
        public const string APP_KEY = "app.package.name";

        private readonly string _packageName;

        private readonly INavigationService _nav;
        private readonly ILogger _logger;

        public LocalNotificationReceiver()
            : this(ServiceLocator.Current.GetInstance<IActiveContextService>(),
                   ServiceLocator.Current.GetInstance<INavigationService>(),
                   ServiceLocator.Current.GetInstance<ILogger>())
        {
        }

        public LocalNotificationReceiver(IActiveContextService context, INavigationService nav, ILogger logger)
        {
            // The package name is captured once at construction, so the active context service
            // must already have a current context when the receiver is created.
            _packageName = context.GetCurrentContext().PackageName;
            _nav = nav;
            _logger = logger;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            ParseIntent(intent);
        }

        private void ParseIntent(Intent intent)
        {
            // validate the intent is meant for us
            if (!intent.HasExtra(LocalNotificationReceiver.APP_KEY) ||
                !intent.GetStringExtra(LocalNotificationReceiver.APP_KEY).Equals(_packageName))
            {
                _logger.Information("[LocalNotificationReceiver]::ParseIntent(): Received intent for different target. Ignoring...");
                return;
            }

            // The extra key is the full type name of PageKey, so senders must use the same type
            // name string as the key.
            var pageKeyString = typeof(PageKey).ToString();

            if (intent.HasExtra(pageKeyString))
            {
                _logger.Information($"[LocalNotificationReceiver]::ParseIntent(): Navigating to {pageKeyString}");
                // The extra's string value is handed to the navigation service as the page key,
                // with true as its second argument.
                _nav.NavigateTo(intent.GetStringExtra(pageKeyString), true);
            }
            else
            {
                _logger.Information("[LocalNotificationReceiver]::ParseIntent(): Unknown intent received");
            }
        }
    }
}
