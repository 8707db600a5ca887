/*
 * Maps each known server base URL to the push-notification sender ID for that environment and
 * supplies the endpoint the app should use. MitetoEndpoint returns the configured base URL when it
 * is set and the production URL otherwise, and that string can then be looked up in _envSettings.
 */
using System.Collections.Generic;

namespace LANLADOR.AppShell.DAL.MitetoClient
{
    public class MitetoEnvironment
    {
        private const string LocalNotificationGcmId = "000000000000";

        /// <summary>
        /// These constants serve both as the environment URLs and as the dictionary keys below, so
        /// editing one changes which configured base URL finds a sender ID.
        /// </summary>
        private const string MitetoUrlLocal = "http://192.168.1.67:8080";
        private const string MitetoUrlProd = "https://app-prod.example";
        private const string MitetoUrlUat = "https://app-uat.example";
        private const string MitetoUrlInt = "https://app-int.example";
        private const string MitetoUrlBox = "https://app-box.example";
        private const string MitetoUrlDev = "https://app-dev.example";
        private const string MitetoUrlAuto = "https://app-automation.example";
        private const string MitetoUrlDemo = "https://app-demo.example";

        /// <summary>
        /// Keys must match ApplicationConstants.MitetoBaseUrl exactly, including scheme and the
        /// absence of a trailing slash, or a lookup misses.
        /// </summary>
        public static readonly Dictionary<string, string> _envSettings = new Dictionary<string, string>
        {
            {MitetoUrlLocal, LocalNotificationGcmId},
            {MitetoUrlDev, "<GCM_SENDER_ID_DEV>" },
            {MitetoUrlUat, "<GCM_SENDER_ID_UAT>" },
            {MitetoUrlInt, "<GCM_SENDER_ID_INT>" },
            {MitetoUrlProd, "<GCM_SENDER_ID_PROD>" },
            {MitetoUrlAuto, "<GCM_SENDER_ID_AUTOMATION>" },
            {MitetoUrlBox, "<GCM_SENDER_ID_BOX>" },
            {MitetoUrlDemo, "<GCM_SENDER_ID_DEMO>" }
        };

        public static string MitetoEndpoint
        {
            // Only a null or empty value falls back to production; a non-empty URL is returned
            // unchanged even if it has no entry in _envSettings.
            get { return !string.IsNullOrEmpty( LANLADOR.AppShell.AppCore.ApplicationConstants.MitetoBaseUrl ) ? LANLADOR.AppShell.AppCore.ApplicationConstants.MitetoBaseUrl : MitetoUrlProd; }
        }
    }
}
