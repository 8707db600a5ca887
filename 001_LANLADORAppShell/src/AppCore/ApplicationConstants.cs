/*
 * Holds app-wide settings in two forms. Plain static fields and toggles keep their values only in
 * memory for the current process. Static properties read and write the persistent ISettings store
 * in AppSettings, under a key equal to the property's own name via nameof. Each settings-backed
 * getter falls back to a default when its key is absent: null for most strings, Guid.Empty text
 * for the organization id, 0 for the sync times, and fixed numbers for the log limits. Renaming
 * such a property changes its key, so values saved under the old name are no longer found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Plugin.Settings.Abstractions;

namespace LANLADOR.AppShell.AppCore
{
    public class ApplicationConstants
    {

        public static string HelpURL { get; set; }
        public static string DatabaseFileName { get; set; } = "appshell.db3";
        /// <summary>
        /// The splice and fiber defaults are kept as text ("0", "2", "12", "1") in plain public
        /// fields, not in AppSettings, so a change made at run time is lost on restart.
        /// </summary>
        public static string SpliceCount = "0";
        public static string Connections = "2";
        public static string NumberOfFiber = "12";
        public static string StartFiberNumber = "1";

		/// <summary>
		/// These switches start false on every launch; they are ordinary auto-properties and never
		/// reach the settings store.
		/// </summary>
		public static bool DisableLimits { get; set; } = false;
		public static bool DisableRogue { get; set; } = false;
		public static bool DisableFiberGroupConnection { get; set; } = false;

		/// <summary>
		/// This is a fixed key string, not a stored value; nothing in this class reads or writes
		/// AppSettings with it.
		/// </summary>
		public static string LetAppShellHandlePushNotifications = "let_appshell_handle_push_notifications";

		/// <summary>
		/// Must be assigned before any property below is read or written, because every getter and
		/// setter calls through it.
		/// </summary>
		public static ISettings AppSettings { get; set; }

		public static string MitetoBaseUrl
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.MitetoBaseUrl), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(MitetoBaseUrl), value); }
		}

		public static string UserName
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.UserName), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(UserName), value); }
		}

		public static string SelectedOrganizationName
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.SelectedOrganizationName), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.SelectedOrganizationName), value); }
		}

		public static string SelectedOrganizationId
		{
			// Unlike the other string settings, a missing organization id reads as
			// Guid.Empty.ToString() rather than null.
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.SelectedOrganizationId), Guid.Empty.ToString()); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.SelectedOrganizationId), value); }
		}

		public static string UriPrefix
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.UriPrefix), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.UriPrefix), value); }
		}

		public static string CommonUriPrefix
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.CommonUriPrefix), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.CommonUriPrefix), value); }
		}

		public static string ApplicationName
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.ApplicationName), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.ApplicationName), value); }
		}

		public static string VersionNumber
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.VersionNumber), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.VersionNumber), value); }
		}

		public static CultureInfo CultureInfo
		{
			get
			{
				// Only the culture name, such as "en-US", is stored, and each read builds a new
				// CultureInfo from it. A culture must therefore be saved before the first read,
				// because the CultureInfo constructor rejects a null name.
				string cultureInfo = AppSettings.GetValueOrDefault(nameof(ApplicationConstants.CultureInfo), default(string));
				return new CultureInfo(cultureInfo);
			}
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.CultureInfo), value.Name); }
		}

		public static string AuthenticationToken
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.AuthenticationToken), default(string)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.AuthenticationToken), value); }
		}

		public static long LastLimitSyncTime
		{
			// A result of 0 means this sync time has never been saved.
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.LastLimitSyncTime), default(long)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.LastLimitSyncTime), value); }
		}

		public static long LastTestSetupSyncTime
		{
			get { return AppSettings.GetValueOrDefault (nameof (ApplicationConstants.LastTestSetupSyncTime), default (long)); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.LastTestSetupSyncTime), value); }
		}

		public static long LastProjectSyncTime
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.LastProjectSyncTime), default(long));  }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.LastProjectSyncTime), value); }
		}

		public static long MaxLogFileSizeCurrent
		{
			// These defaults apply until a value is saved: 1000000 here, 5 for the file count and
			// 2 for the level.
			get { return AppSettings.GetValueOrDefault(nameof (ApplicationConstants.MaxLogFileSizeCurrent), 1000000L); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.MaxLogFileSizeCurrent), value); }
		}
		public static int MaxLogFilesCurrent
		{
			get { return AppSettings.GetValueOrDefault(nameof (ApplicationConstants.MaxLogFilesCurrent), 5); }
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.MaxLogFilesCurrent), value); }
		}
		public static int LogLevelCurrent
		{
			get { return AppSettings.GetValueOrDefault(nameof(ApplicationConstants.LogLevelCurrent), 2);
			}
			set { AppSettings.AddOrUpdateValue(nameof(ApplicationConstants.LogLevelCurrent), value); }
		}
      

    }
}
