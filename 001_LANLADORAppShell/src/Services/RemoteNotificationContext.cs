/*
 * Plain holder for remote-notification settings: platform, notification handler, registered tool
 * and endpoint version, plus the app's bundle id and version. It has no logic, and every property
 * is freely settable and starts at its default.
 */
using System;

namespace LANLADOR.AppShell.Services
{
    public class RemoteNotificationContext : IRemoteNotificationContext
    {
        public LANLADOR.AppShell.AppCore.Enums.Platform CurrentPlatform { get; set; }
        public LANLADOR.AppShell.AppCore.Enums.NotificationHandler Handler { get; set; }
        public LANLADOR.AppShell.AppCore.Enums.RegisteringForTool RegisteredForTool { get; set; }
        public LANLADOR.AppShell.AppCore.Enums.MitetoEndpointVersion MitetoVersion { get; set; }

        #region App Version Info
        public string BundleId { get; set; }
        public string Version { get; set; }

        #endregion

        public RemoteNotificationContext()
        {
        }
    }
}
