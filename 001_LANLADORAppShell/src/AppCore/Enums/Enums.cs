/*
 * Enumerations shared across the shell: which endpoint version and tool updates a device registers
 * for, the kinds and actions of remote notifications, the handler that delivers them, the progress
 * meter style and the target platform.
 */
namespace LANLADOR.AppShell.AppCore.Enums
{
    public enum MitetoEndpointVersion
    {
        V1,
        V2
    }

    /// <summary>
    /// None and All bracket the individual tools, and None is first, so it is the zero value an
    /// unset field holds.
    /// </summary>
    public enum RegisteringForTool
    {
        None, // not registered for any tool
        Gemini,
        OTDR,
        Splicer,
        Inspection,
        OLTS,
        Certification,
        All // all tool updates registered for
    }

    public enum RemoteNotificationType
    {
        ProjectTool,
        OrganizationTool,
        Project,
        Organization,
        PostInstallation,
    }

    public enum RemoteNotificationAction
    {
        /// <summary>
        /// NONE is the zero value, so an action that was never assigned reads as NONE.
        /// </summary>
        NONE,
        ADDED,
        UPDATED,
        REMOVED
    }

    public enum NotificationHandler
    {
        GCM,
        PushyMe,
        Firebase,
        Foundation,
        SystemTray,
        IntegratedInboxWithCustomEvent
    }

    public enum ProgressMeterType
    {
        Thermometer,
        Spinner
    }

    public enum Platform
    {
        Android,
        IOS,
        UBase1,
        Foundation
    }
}
