namespace Gemini.Shared
{
    /// <summary>
    /// The types of push notification handlers supported
    /// </summary>
    public enum NotificationHandler
    {
        /// <summary>
        /// Google cloud messaging for Android
        /// </summary>
        GCM,

        /// <summary>
        /// PushMe for IOS
        /// </summary>
        PushyMe,

        /// <summary>
        /// Apple for IOS
        /// </summary>
        APN,

        /// <summary>
        /// Firebase for Android
        /// </summary>
        FCM
    }
}
