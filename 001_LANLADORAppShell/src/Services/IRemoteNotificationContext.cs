/*
 * Describes a device's notification registration: handler, platform, tool subscription, endpoint
 * version, bundle id and version, all of them settable.
 */
using LANLADOR.AppShell.AppCore.Enums;
using System;

namespace LANLADOR.AppShell.Services
{
    public interface IRemoteNotificationContext
    {
        NotificationHandler Handler { get; set; }
        Platform CurrentPlatform { get; set; }
        RegisteringForTool RegisteredForTool { get; set; }
        MitetoEndpointVersion MitetoVersion { get; set; }

        string BundleId { get; set; }

        string Version { get; set; }
    }
}
