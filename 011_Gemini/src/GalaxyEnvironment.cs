/*
 * Holds the cloud endpoint the app talks to and derives the notification sender id and the
 * Firebase app id from it. Both ids are looked up in static tables keyed by the endpoint URL
 * string, so the endpoint is the only state callers change. Every read of GalaxyGcmId or
 * FirebaseAppId reflects the value last assigned to GalaxyEndpoint. The endpoint starts as the
 * production URL. An endpoint missing from a table is given a default constant instead.
 */
namespace Gemini
{
    using System;
    using System.Collections.Generic;

    using Gemini.Shared.Extensions;

    public static class GalaxyEnvironment
    {
        #region Private Constants

        /// <summary>
        /// Serves as the sender id of the local endpoint and as the fallback GalaxyGcmId passes for
        /// an endpoint missing from the table.
        /// </summary>
        private const string LocalNotificationGcmId = "000000000000";

        private const string DefaultFirebaseAppId = "000000000000";

        /// <summary>
        /// These URLs are the keys of both tables below. Dictionary&lt;string,string&gt; uses the
        /// default ordinal, case-sensitive comparer, so an assigned endpoint gets its own ids only
        /// on an exact match, including case and any trailing slash.
        /// </summary>
        private const string MitetoUrlLocal = "http://192.168.1.67:8080";
        private const string MitetoUrlProd = "https://cloud.example";
        private const string MitetoUrlUat = "https://uat.cloud.example";
        private const string MitetoUrlDev = "https://dev.cloud.example";
        private const string MitetoUrlAuto = "https://automation.cloud.example";
        private const string MitetoUrlBox = "https://box.cloud.example";
        private const string MitetoUrlInt = "https://int.cloud.example";
        private const string MitetoUrlDemo = "https://demo.cloud.example";

        #endregion

        #region Private fields

        /// <summary>
        /// One entry per endpoint constant above, mapping each URL to the notification sender id
        /// for that environment.
        /// </summary>
        private static Dictionary<string, string> _galaxyEnvSettings = new Dictionary<string, string>
                                                                           {
                                                                               { MitetoUrlLocal, LocalNotificationGcmId },
                                                                               { MitetoUrlDev, "DEV_GCM_SENDER_ID" },
                                                                               { MitetoUrlUat, "UAT_GCM_SENDER_ID" },
                                                                               { MitetoUrlProd, "PROD_GCM_SENDER_ID" },
                                                                               { MitetoUrlAuto, "AUTOMATION_GCM_SENDER_ID" },
                                                                               { MitetoUrlBox, "BOX_GCM_SENDER_ID" },
                                                                               { MitetoUrlInt, "INT_GCM_SENDER_ID" },
                                                                               { MitetoUrlDemo, "DEMO_GCM_SENDER_ID" },
                                                                           };

        // this one is 'static' & 'readonly' as we dont have to configure that for every other endpoint yet
        // the only reason why its here is because in due time they may have a reason to have a different
        // id for each endpoint
        private static readonly Dictionary<string, string> _firebaseAppId = new Dictionary<string, string>
                                                                                {
                                                                                    { MitetoUrlLocal, "UAT_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlDev, "DEV_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlUat, "UAT_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlProd, "PROD_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlAuto, "UAT_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlBox, "UAT_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlInt, "INT_FIREBASE_APP_ID" },
                                                                                    { MitetoUrlDemo, "UAT_FIREBASE_APP_ID" },
                                                                                };

        /// <summary>
        /// Starts at production; the GalaxyEndpoint setter stores whatever string it is given
        /// without checking it against the tables.
        /// </summary>
        private static string _mitetoEndPoint = MitetoUrlProd;

        /// <summary>
        /// Evaluated once at type initialization, after _mitetoEndPoint, because static initializers
        /// run in textual order; moving this above line 60 would look up a null key and throw.
        /// </summary>
        private static string _notificationsGcmId = _galaxyEnvSettings[_mitetoEndPoint];

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        public static string GalaxyEndpoint
        {
            get { return _mitetoEndPoint; }
            set
            {
                _mitetoEndPoint = value;
            }
        }

        public static string GalaxyGcmId
        {
            // The lookup runs on every read, so a new GalaxyEndpoint takes effect at once. For
            // example, after the dev URL is assigned this returns the dev sender id, and after an
            // unlisted URL it is given LocalNotificationGcmId as the fallback.
            get { return _galaxyEnvSettings.GetOrDefault(_mitetoEndPoint, LocalNotificationGcmId); }

            set { _notificationsGcmId = value; }
        }

        /// <summary>
        /// The same per-read lookup against the Firebase table, with DefaultFirebaseAppId as the
        /// fallback. The local, automation, box and demo endpoints all map to the UAT app id.
        /// </summary>
        public static string FirebaseAppId => _firebaseAppId.GetOrDefault(_mitetoEndPoint, DefaultFirebaseAppId);

        /// <summary>
        /// Returns the production constant whatever the current endpoint is.
        /// </summary>
        public static String MitetoProductionUrl => MitetoUrlProd;

        #endregion
    }
}
