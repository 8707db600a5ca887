/*
 * Builds a project-tool notification by copying type, organization, project uid and name, action
 * and tool from a RemoteNotificationMessage, leaving NotificationAction behind. The constructor
 * dereferences message, so a null argument throws. The fields are copied once at construction and
 * do not follow the source afterwards.
 */
using System;

namespace LANLADOR.AppShell.AppCore
{
    /// <summary>
    /// Remote notification project tool message.
    /// </summary>
    public class RemoteNotificationProjectToolMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteNotificationProjectToolMessage"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public RemoteNotificationProjectToolMessage(RemoteNotificationMessage message)
        {
            this.NotificationType = message.NotificationType;
            this.OrganizationId = message.OrganizationId;
            this.ProjectUid = message.ProjectUid;
            this.ProjectName = message.ProjectName;
            // Action here comes from the projectAction JSON key rather than notificationAction.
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
