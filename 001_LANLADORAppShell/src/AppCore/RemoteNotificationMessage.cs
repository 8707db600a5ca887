/*
 * Maps the JSON body of a remote notification onto typed properties through Newtonsoft attributes.
 * Each enum is read and written as its member name string, not its number, so renaming an enum
 * member breaks payloads. Several wire names differ from the property names: projectAction fills
 * Action, and notificationTool fills Tool. The project and organization message classes copy
 * subsets of these fields in their constructors.
 */
using LANLADOR.AppShell.AppCore.Enums;
using System;
namespace LANLADOR.AppShell.AppCore
{
    /// <summary>
    /// Remote notification message.
    /// </summary>
    public class RemoteNotificationMessage
    {
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("notificationType")]
        public RemoteNotificationType NotificationType { get; set; }

        [Newtonsoft.Json.JsonProperty("organizationId")]
        public long OrganizationId { get; set; }

        [Newtonsoft.Json.JsonProperty("projectName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// Action and NotificationAction share one enum type but come from different JSON keys, so
        /// a payload may set one and leave the other at its default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("projectAction")]
        public RemoteNotificationAction Action { get; set; }

        [Newtonsoft.Json.JsonProperty("projectUid")]
        public string ProjectUid { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("notificationAction")]
        public RemoteNotificationAction NotificationAction { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("notificationTool")]
        public RegisteringForTool Tool { get; set; }
    }
}
