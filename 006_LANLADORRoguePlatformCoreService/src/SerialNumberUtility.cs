using System.Text.RegularExpressions;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Rogue serial numbers, which are also the Bluetooth names the carriers advertise: a letter
    /// prefix, an optional dash and at least four digits, for example GEM-000123.
    /// </summary>
    public static class SerialNumberUtility
    {
        private static readonly Regex SerialNumberPattern = new Regex(@"^[A-Za-z]{2,5}-?[0-9]{4,}$");

        public static bool IsValidSerialNumber(string serialNumber)
        {
            return !string.IsNullOrWhiteSpace(serialNumber) && SerialNumberPattern.IsMatch(serialNumber.Trim());
        }

        /// <summary>
        /// Whether a bonded Bluetooth device is a Rogue the app can connect to: its name must be a
        /// serial number.
        /// </summary>
        public static bool CanConnectToBluetooth(string bluetoothName)
        {
            return IsValidSerialNumber(bluetoothName);
        }

        /// <summary>
        /// Serial number given to a Turbo OLTS module that reports none (an uncalibrated module).
        /// </summary>
        public static string GetDefaultTurboOltsModuleSerialNumber()
        {
            return "OLTS-000000";
        }
    }
}
