/*
 * Condenses a list of installed packages into a name-to-version map and exposes selected entries
 * as named string properties of a carrier. ConvertToCarrierInformation filters and deduplicates
 * the list, then hands the dictionary to CarrierInformation, which reads and writes it through
 * GetValueForKey and SetValueForKey. A CarrierInformation built without a dictionary creates one
 * lazily on its first set, and ToString renders the properties as a multi-line summary.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient;
using LANLADOR.AppShell.Services;
namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity
{
    public static class CarrierInformationUtility
    {
        /// <summary>
        /// Only Name and Version of each package are read. Entries where either is null are
        /// skipped, and for a repeated name the first occurrence in list order wins, so [A 1.0, A
        /// 2.0] yields A → 1.0.
        /// </summary>
        public static CarrierInformation ConvertToCarrierInformation(List<Package> infos)
        {
            // sometimes there can be multiple instances of packages with the same name. We already know which instance to prefer and
            // returns the preferred instance, we just need to discard the duplicates.
            var processedPackages = new Dictionary<string, string>();
            // A null list yields an instance with no dictionary, whose getters return null, or an
            // empty string for SerialNumber.
            if (infos == null)
            {
                return new CarrierInformation();
            }

            foreach (var package in infos)
            {
                if (package.Name != null && package.Version != null && !processedPackages.ContainsKey(package.Name))
                {
                    processedPackages.Add(package.Name, package.Version);
                }
            }
            return new CarrierInformation(processedPackages);
        }
    }

    public class CarrierInformation
    {
        /// <summary>
        /// Maps package name to version and stays null until a dictionary is passed in or a setter
        /// runs. Keys are matched with the default case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, string> _rawInfo;

        public CarrierInformation() { }
        public CarrierInformation(Dictionary<string, string> rawInfo) { _rawInfo = rawInfo; }

        /// <summary>
        /// Unlike the other properties, a missing serial number reads as an empty string rather
        /// than null.
        /// </summary>
        public string SerialNumber { get
            {
                if (_rawInfo == null || !_rawInfo.ContainsKey("SerialNumber")) {
                    return string.Empty;
                }
                else {
                    return _rawInfo["SerialNumber"];
                }
            }
            set
            {
                SetValueForKey(value, "SerialNumber");
            }
        }

        public string SaturnService
        {
            get
            {
                return GetValueForKey("com.elbetor.saturnservice");
            }
            set
            {
                SetValueForKey(value, "com.elbetor.saturnservice");
            }
        }

        public string Launcher {
            get
            {
                return GetValueForKey("com.elbetor.foundation.launcher");
            }
            set
            {
                SetValueForKey(value, "com.elbetor.foundation.launcher");
            }
        }

        public string DataStorageService {
            get
            {
                return GetValueForKey("com.elbetor.foundation.datastorageservice");
            }
            set 
            {
                SetValueForKey(value, "com.elbetor.foundation.datastorageservice");
            }
        }

        public string PowerManagerService {
            get
            {
                return GetValueForKey("com.elbetor.powermanagerservice");
            } 
            set
            {
                SetValueForKey(value, "com.elbetor.powermanagerservice");
            }
        }

        public string PowerManagerFirmware {
            get
            {
                return GetValueForKey("powermanagerfirmware");
            }
            set 
            {
                SetValueForKey(value, "powermanagerfirmware");
            }
        }

        public string MPOSwitchService {
            get
            {
                return GetValueForKey("com.elbetor.foundation.geminimposervice");
            }
            set 
            {
                SetValueForKey(value, "com.elbetor.foundation.geminimposervice");
            }
        }

        public string BluetoothPairing {
            get
            {
                return GetValueForKey("com.elbetor.foundation.bluetoothqr");
            }
            set 
            {
                SetValueForKey(value, "com.elbetor.foundation.bluetoothqr");
            }
        }

        /// <summary>
        /// This is the only entry whose key contains a space, and ToString shows it only when it is
        /// non-empty.
        /// </summary>
        public string EventAnalysis {
            get
            {
                return GetValueForKey("event analysis");
            }
            set
            {
                SetValueForKey(value, "event analysis");
            }
        }

        /// <summary>
        /// Each ?? "" turns a missing entry into a blank after its label, so every labelled line
        /// except Event Analysis always appears. Event Analysis is appended last, without a
        /// trailing newline.
        /// </summary>
        public override string ToString()
        {
            var toReturn = $" Serial #: {SerialNumber ?? ""}\n" +
                $" Launcher: {Launcher ?? ""}\n" +
                $" Data Storage Service: {DataStorageService ?? ""}\n" +
                $" Power Manager Service: {PowerManagerService ?? ""}\n" +
                $" Power Manager Firmware: {PowerManagerFirmware ?? ""}\n" +
                $" MPO Switch Service: {MPOSwitchService ?? ""}\n" + 
                $" Bluetooth Pairing: {BluetoothPairing ?? ""}\n" +
                $" Saturn Service: {SaturnService ?? ""}\n";

            if (!string.IsNullOrEmpty(EventAnalysis)) {
                toReturn += $" Event Analysis: {EventAnalysis}";
            }
            return toReturn;
        }

        /// <summary>
        /// Replaces any existing value for the key, where Dictionary.Add alone would throw on a
        /// duplicate. A null val is stored as is, and the getters then return null.
        /// </summary>
        private void SetValueForKey(string val, string key)
        {
            if (_rawInfo == null) {
                _rawInfo = new Dictionary<string, string>();
            }
            if (_rawInfo.ContainsKey(key))
            {
                _rawInfo.Remove(key);
            }
            _rawInfo.Add(key, val);
        }

        /// <summary>
        /// Returns null for a missing key or an absent dictionary, and ToString maps that to a
        /// blank.
        /// </summary>
        private string GetValueForKey(string key)
        {
            if (_rawInfo != null && _rawInfo.ContainsKey(key))
            {
                return _rawInfo[key];
            }
            return null;
        }
    }
}
