namespace LANLADOR.AppShell.AppCore
{
    /// <summary>
    /// Remote notification organization tool message.
    /// </summary>
    public class RemoteNotificationOrgToolMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteNotificationOrgToolMessage"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public RemoteNotificationOrgToolMessage(RemoteNotificationMessage message)
        {
            // Copies only the organization-level fields, and the project fields are dropped. A
            // null message throws NullReferenceException.
            this.NotificationType = message.NotificationType;
            this.OrganizationId = message.OrganizationId;
            this.NotificationAction = message.NotificationAction;
            this.Tool = message.Tool;
        }

        public Enums.RemoteNotificationType NotificationType { get; set; }

        public long OrganizationId { get; set; }

        public Enums.RemoteNotificationAction NotificationAction { get; set; }

        public Enums.RegisteringForTool Tool { get; set; }
    }
}
