/*
 * Reads and writes the app's persisted settings. Typed values (sync times, last devices, user,
 * organization, flags, the cloud state) go into the injected shared preferences and are written
 * synchronously with Commit. Objects are stored as their transportable string and parsed back on
 * read. A missing key gives a fixed default rather than an error.
 */
using Android.Content;
using Gemini.Shared;
using Plugin.Settings.Abstractions;

namespace Gemini.Services
{
    /// <summary>
    /// The app's stored state. Most values live in the given shared preferences; the generic
    /// key/value pairs live in the settings plugin; the last Rogue's serial number lives under the
    /// key the auto-connect service reads, so a reconnect at start finds it.
    /// </summary>
    public class PreferencesService : IPreferencesService, IGenericPreferencesService
    {
        /// <summary>
        /// Returned by GetLastRogueDeviceSerialNumber when no serial number has been saved.
        /// </summary>
        public const string DEFAULT_DEVICE_SERIAL_NUMBER = "default";
        public const string PREF_KEY_LOCAL_DB_CHANGED = "local_db_changed";

        private const string PREF_KEY_LAST_LIMIT_SYNC_TIME = "last_limit_sync_time";
        private const string PREF_KEY_LAST_TEST_SETUP_SYNC_TIME = "last_test_setup_sync_time";
        private const string PREF_KEY_LAST_ROGUE_DEVICE = "last_rogue_device";
        private const string PREF_KEY_LAST_BLUETOOTH_DEVICE = "last_bluetooth_device";
        private const string PREF_KEY_LAST_USER_ID = "last_user_id";
        private const string PREF_KEY_LAST_ORGANIZATION = "last_organization";
        private const string PREF_KEY_COPY_TO_MITETO = "copy_to_miteto";
        private const string PREF_KEY_USER_COPIED_OFFLINE_DATA = "user_copied_offline_data";
        private const string PREF_KEY_LAST_CLOUD_CONNECTION_STATE = "last_cloud_connection_state";
        private const string PREF_KEY_LOG_ALL_SYNC_CALLS = "log_all_sync_calls";
        private const string PREF_KEY_SHOW_ROGUE_SELECT_AT_STARTUP = "show_rogue_select_at_startup";
        // The auto-connect service (RoguePlatform) reads this key.
        private const string PREF_KEY_LAST_ROGUE_DEVICE_SERIAL_NUMBER = "last_rogue_device_serial_number";

        /// <summary>
        /// Backs every value except the Rogue serial number and the generic string pairs.
        /// </summary>
        private readonly ISharedPreferences _preferences;
        private readonly ISettings _settings;

        public PreferencesService(ISharedPreferences preferences, ISettings settings)
        {
            _preferences = preferences;
            _settings = settings;
        }

        /// <summary>
        /// Commit writes to storage before returning, so a read straight after sees the new value;
        /// its success flag is ignored.
        /// </summary>
        public void PutLastLimitSyncTime(long time)
        {
            _preferences.Edit().PutLong(PREF_KEY_LAST_LIMIT_SYNC_TIME, time).Commit();
        }

        public long GetLastLimitSyncTime()
        {
            // Gives 0 when no time has been stored yet.
            return _preferences.GetLong(PREF_KEY_LAST_LIMIT_SYNC_TIME, 0);
        }

        public void PutLastTestSetupSyncTime(long time)
        {
            _preferences.Edit().PutLong(PREF_KEY_LAST_TEST_SETUP_SYNC_TIME, time).Commit();
        }

        public long GetLastTestSetupSyncTime()
        {
            return _preferences.GetLong(PREF_KEY_LAST_TEST_SETUP_SYNC_TIME, 0);
        }

        public void PutLastRogueDevice(RogueDevice device)
        {
            // A null device stores null, which Android treats as removing the key, so the getter
            // then returns null.
            _preferences.Edit().PutString(PREF_KEY_LAST_ROGUE_DEVICE, device?.ToTransportableFormat()).Commit();
        }

        public RogueDevice GetLastRogueDevice()
        {
            var format = _preferences.GetString(PREF_KEY_LAST_ROGUE_DEVICE, null);
            // An empty string is treated the same as a missing key and gives null rather than a
            // parse attempt.
            return string.IsNullOrEmpty(format) ? null : RogueDevice.FromTransportableFormat(format);
        }

        public void PutLastBluetoothDevice(RemoteBluetoothDevice device)
        {
            _preferences.Edit().PutString(PREF_KEY_LAST_BLUETOOTH_DEVICE, device?.ToTransportableFormat()).Commit();
        }

        public RemoteBluetoothDevice GetLastBluetoothDevice()
        {
            var format = _preferences.GetString(PREF_KEY_LAST_BLUETOOTH_DEVICE, null);
            return string.IsNullOrEmpty(format) ? null : RemoteBluetoothDevice.FromTransportableFormat(format);
        }

        public void PutLastUserId(string email)
        {
            _preferences.Edit().PutString(PREF_KEY_LAST_USER_ID, email).Commit();
        }

        public string GetLastUserId()
        {
            return _preferences.GetString(PREF_KEY_LAST_USER_ID, null);
        }

        public void PutLastOrganization(Organization organization)
        {
            _preferences.Edit().PutString(PREF_KEY_LAST_ORGANIZATION, organization?.ToTransportableFormat()).Commit();
        }

        public Organization GetLastOrganization()
        {
            var format = _preferences.GetString(PREF_KEY_LAST_ORGANIZATION, null);
            return string.IsNullOrEmpty(format) ? null : Organization.FromTransportableFormat(format);
        }

        /// <summary>
        /// GetBool and PutBool back all the named boolean flags below, and
        /// IGenericPreferencesService callers can use any key with them.
        /// </summary>
        public bool GetBool(string key, bool defaultValue)
        {
            return _preferences.GetBoolean(key, defaultValue);
        }

        public void PutBool(string key, bool value)
        {
            _preferences.Edit().PutBoolean(key, value).Commit();
        }

        /// <summary>
        /// Only a change that asks for the copy marks the offline data for copying.
        /// </summary>
        public void PutCopyOfflineDataToMiteto(LocalRepositoryChangedMessage msg)
        {
            // Only sets the flag and never clears it; a null message or one without
            // TriggerCopyToMiteto leaves the stored value as it was, and only SetNoCopyToMiteto
            // turns it off.
            if (msg != null && msg.TriggerCopyToMiteto)
            {
                SetYesCopyToMiteto();
            }
        }

        public void SetNoCopyToMiteto()
        {
            PutBool(PREF_KEY_COPY_TO_MITETO, false);
        }

        public bool GetCopyToMiteto()
        {
            return GetBool(PREF_KEY_COPY_TO_MITETO, false);
        }

        public bool UserCopiedOfflineData
        {
            get { return GetBool(PREF_KEY_USER_COPIED_OFFLINE_DATA, false); }
            set { PutBool(PREF_KEY_USER_COPIED_OFFLINE_DATA, value); }
        }

        public void SetYesCopyToMiteto()
        {
            PutBool(PREF_KEY_COPY_TO_MITETO, true);
        }

        public CloudConnectionStateEnum LastCloudConnectionState
        {
            // The enum is stored as its underlying int, so the numbering of
            // CloudConnectionStateEnum must stay stable for old values to read back correctly.
            // With nothing stored, it reads Offline.
            get { return (CloudConnectionStateEnum)_preferences.GetInt(PREF_KEY_LAST_CLOUD_CONNECTION_STATE, (int)CloudConnectionStateEnum.Offline); }
            set { _preferences.Edit().PutInt(PREF_KEY_LAST_CLOUD_CONNECTION_STATE, (int)value).Commit(); }
        }

        public bool LogAllSyncCalls
        {
            get { return GetBool(PREF_KEY_LOG_ALL_SYNC_CALLS, false); }
            set { PutBool(PREF_KEY_LOG_ALL_SYNC_CALLS, value); }
        }

        public bool GetShowRogueSelectAtAppStartup()
        {
            // Defaults to true, so the selection shows at startup until something stores false.
            return GetBool(PREF_KEY_SHOW_ROGUE_SELECT_AT_STARTUP, true);
        }

        public void PutShowRogueSelectAtAppStartup(bool value)
        {
            PutBool(PREF_KEY_SHOW_ROGUE_SELECT_AT_STARTUP, value);
        }

        public string GetLastRogueDeviceSerialNumber()
        {
            // Kept in the Xamarin.Essentials store rather than in _preferences, so it cannot be
            // read through GetBool or _preferences.
            return Xamarin.Essentials.Preferences.Get(PREF_KEY_LAST_ROGUE_DEVICE_SERIAL_NUMBER, DEFAULT_DEVICE_SERIAL_NUMBER);
        }

        public void PutLastRogueDeviceSerialNumber(string serialNumber)
        {
            // A null serial number makes Xamarin.Essentials remove the key, after which the getter
            // returns DEFAULT_DEVICE_SERIAL_NUMBER.
            Xamarin.Essentials.Preferences.Set(PREF_KEY_LAST_ROGUE_DEVICE_SERIAL_NUMBER, serialNumber);
        }

        public string GetValueForKey(string key, string defaultValue)
        {
            // A third store, the settings plugin, separate from both stores above.
            return _settings.GetValueOrDefault(key, defaultValue);
        }

        public void SetValueForKey(string key, string value)
        {
            _settings.AddOrUpdateValue(key, value);
        }
    }
}
