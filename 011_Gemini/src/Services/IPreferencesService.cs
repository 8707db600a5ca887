using Gemini.Shared;

namespace Gemini.Services
{
    /// <summary>
    /// This interface all platform-specific preferences services to implement.
    /// </summary>
    public interface IPreferencesService
    {
        /// <summary>
        /// Sets the time that the last limit sync occurred.
        /// </summary>
        /// <param name="time">The milliseconds since Epoch in which the sync occurred.</param>
        void PutLastLimitSyncTime(long time);

        /// <summary>
        /// Gets the time that the last limit sync occurred.
        /// </summary>
        /// <returns>The milliseconds since Epoch in which the sync occurred.</returns>        
        long GetLastLimitSyncTime();

        /// <summary>
        /// Sets the time that the last test setup sync occurred.
        /// </summary>
        /// <param name="time">The milliseconds since Epoch in which the sync occurred.</param>
        void PutLastTestSetupSyncTime(long time);

        /// <summary>
        /// Gets the time that the last test setup sync occurred.
        /// </summary>
        /// <returns>The milliseconds since Epoch in which the sync occurred.</returns>  
        long GetLastTestSetupSyncTime();

        /// <summary>
        /// Stores the RogueDevice in persistent memory.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <remarks>
        /// <see cref="RogueDevice.FriendlyName"/>
        /// </remarks>
        void PutLastRogueDevice(Shared.RogueDevice device);

        /// <summary>
        /// Gets the RogueDevice from persistent memory.
        /// </summary>
        Shared.RogueDevice GetLastRogueDevice();

        /// <summary>
        /// Stores the RemoteBluetoothDevice in persistent memory.
        /// </summary>
        /// <param name="device">The device.</param>
        void PutLastBluetoothDevice(Shared.RemoteBluetoothDevice device);

        /// <summary>
        /// Gets the RemoteBluetoothDevice from persistent memory.
        /// </summary>
        Shared.RemoteBluetoothDevice GetLastBluetoothDevice();

        /// <summary>
        /// Stores the last user ID in persistent memory.
        /// </summary>
        /// <param name="email">The email address for recovery.</param>
        void PutLastUserId(string email);

        /// <summary>
        /// Gets the last user ID email address.
        /// </summary>
        string GetLastUserId();

        /// <summary>
        /// Stores the last signed-in organization in persistent memory.
        /// </summary>
        /// <param name="organization">The organization.</param>
        void PutLastOrganization(Shared.Organization organization);

        /// <summary>
        /// Gets the last organization object.
        /// </summary>
        Shared.Organization GetLastOrganization();

        /// <summary>
        /// Gets a boolean value from persistent memory at the specified key. If no key exists, returns the default.
        /// </summary>
        /// <param name="key">A unique string that represents the value to be retrieved.</param>
        /// <param name="defaultValue"> A boolean to return if the value doesn't exist in memory already </param>
        /// <returns>True or false if value was found in memory, or returns the default.</returns>
        bool GetBool(string key, bool defaultValue);

        /// <summary>
        /// Sets a boolean value to persistent memory at the specified key; overwrites existing value if voncrete.
        /// </summary>
        /// <param name="key">A unique string that represents the value to set.</param>
        /// <param name="value">A boolean to set in memory.</param>
        void PutBool(string key, bool value);

        /// <summary>
        /// Copies the offline data to miteto post login
        /// </summary>
        /// <param name="msg">A message containing information on data that was changed when offline</param>
        void PutCopyOfflineDataToMiteto(Gemini.Shared.LocalRepositoryChangedMessage msg);

        /// <summary>
        /// Set data copy to miteto to false. For testing purposes.
        /// </summary>
        void SetNoCopyToMiteto();

        /// <summary>
        /// Returns the flag set by SetYesCopyToMiteto and SetNoCopyToMiteto, and decides whether
        /// offline data is copied to Miteto after login.
        /// </summary>
        bool GetCopyToMiteto();

        /// <summary>
        /// Check to see if the user copied data from offline to miteto
        /// </summary>
        bool UserCopiedOfflineData { get; set; }

        /// <summary>
        /// Counterpart to SetNoCopyToMiteto; whichever of the two is called last decides what
        /// GetCopyToMiteto returns.
        /// </summary>
        void SetYesCopyToMiteto();

        /// <summary>
        /// Get/Set the last cloud connection state, synced via cloud preference state messages.
        /// </summary>
        CloudConnectionStateEnum LastCloudConnectionState { get; set; }

        /// <summary>
        /// Get/Set the value of log all sync calls, this allows us to log more detailed sync debug logs via the debug view.
        /// </summary>
        bool LogAllSyncCalls { get; set; }
        /// <summary>
        /// Controls whether the device selection screen appears at startup; the value persists
        /// between launches.
        /// </summary>
        bool GetShowRogueSelectAtAppStartup();

        void PutShowRogueSelectAtAppStartup(bool value);

        /// <summary>
        /// The serial number is stored apart from PutLastRogueDevice, so the two values can differ.
        /// </summary>
        string GetLastRogueDeviceSerialNumber();
        void PutLastRogueDeviceSerialNumber(string serialNumber);
    }
}
