/*
 * Builds a project-level notification by copying type, organization, project uid and name, action
 * and tool from a RemoteNotificationMessage; NotificationAction is not carried over. The
 * constructor dereferences message, so it must not be null. The values are copied once, and later
 * changes to the source are not seen.
 */
using System;

namespace LANLADOR.AppShell.AppCore
{
    /// <summary>
    /// Remote notification project message.
    /// </summary>
    public class RemoteNotificationProjectMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteNotificationProjectMessage"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public RemoteNotificationProjectMessage(RemoteNotificationMessage message)
        {
            this.NotificationType = message.NotificationType;
            this.OrganizationId = message.OrganizationId;
            this.ProjectUid = message.ProjectUid;
            this.ProjectName = message.ProjectName;
            // This is the value from the projectAction JSON key, not from notificationAction.
            this.Action = message.Action;
            this.Tool = message.Tool;
        }

        public Enums.RemoteNotificationType NotificationType { get; set; }

        public long OrganizationId { get; set; }

        public string ProjectUid { get; set; }

        public string ProjectName { get; set; }

        public Enums.RemoteNotificationAction Action { get; set; }

        public Enums.RegisteringForTool Tool { get; set; }
    }
}
