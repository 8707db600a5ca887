namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Name is the device's Bluetooth name. Pair allows pairing an unpaired device; ForceRepair
    /// removes an existing pairing first.
    /// </summary>
    public class BluetoothConnectionParameters : IRogueConnectionParams
    {
        /// <summary>
        /// The serial port profile service.
        /// </summary>
        public const string DEFAULT_UUID = "00001101-0000-1000-8000-00805F9B34FB";

        public BluetoothConnectionParameters()
        {
            Uuid = DEFAULT_UUID;
        }

        public bool ForceRepair { get; set; }
        public bool Pair { get; set; }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public bool OverrideTotalConnectionTimeout { get; set; }
        public int TotalConnectionTimeoutMs { get; set; }
    }
}
