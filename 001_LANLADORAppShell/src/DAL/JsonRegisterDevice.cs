/*
 * Builds the JSON body for registering a device for remote notifications from a notification
 * context and a device id. The tool, platform and handler enums are written as their lower-cased
 * member names, and the bundle id and version are copied as given.
 */
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Services;
using Newtonsoft.Json;

namespace LANLADOR.AppShell.DAL
{
    public class JsonRegisterDevice
    {
        public JsonRegisterDevice(IRemoteNotificationContext remoteNotificationContext, string deviceId)
        {
            // Enum.GetName returns null for a value that is not a defined member, and ToLower then
            // throws, so construction fails for undefined enum values.
            Tool = System.Enum.GetName(typeof(RegisteringForTool), remoteNotificationContext.RegisteredForTool).ToLower();
            Platform = System.Enum.GetName(typeof(Platform), remoteNotificationContext.CurrentPlatform).ToLower();
            Provider = System.Enum.GetName(typeof(NotificationHandler), remoteNotificationContext.Handler).ToLower();
            DeviceId = deviceId;
            BundelId = remoteNotificationContext.BundleId;
            Version = remoteNotificationContext.Version;
        }

        [JsonProperty("tool")]
        public string Tool { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("provider")]
        public string Provider { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The C# property is named BundelId, but it serializes under the JSON key bundleId.
        /// </summary>
        [JsonProperty("bundleId")]
        public string BundelId { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
