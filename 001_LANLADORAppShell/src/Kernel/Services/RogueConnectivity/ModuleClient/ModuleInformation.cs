/*
 * Reads and writes one module's fields in a flat dictionary, where each field is stored under a
 * key suffixed with the module's index. Getters go through GetValue and setters through SetValue,
 * both building the key with GetKey. FirmwareVersions further splits the stored version string
 * into its parts.
 */
using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient
{
    public class ModuleInformation
    {
        /// <summary>
        /// Held by reference, so setters write into the same dictionary that any other instance
        /// built from it reads.
        /// </summary>
        private Dictionary<string, string> _rawInfo;
        private int _moduleId;

        public ModuleInformation() { }
        public ModuleInformation(Dictionary<string, string> rawInfo, int moduleId) 
        { 
            _rawInfo = rawInfo;
            _moduleId = moduleId;
        }

        /// <summary>
        /// Prefers ':' over '|' as the separator, so "1.0:2.3" and "1.0|2.3" each give two parts. A
        /// string with neither, or an empty one, yields null rather than a one-element array.
        /// </summary>
        public string[] FirmwareVersions
        {
            get {
                var fwString = FirmwareVersionString;
                if (string.IsNullOrEmpty(fwString)) {
                    return null;
                }

                var splitChar = '\0';
                if (fwString.Contains(":"))
                {
                    splitChar = ':';
                }
                else if (fwString.Contains("|"))
                {
                    splitChar = '|';
                }
                else {
                    return null;
                }

                return fwString.Split(splitChar);
            }
        }

        public string FirmwareVersionString { 
            get
            {
                return GetValue("Version");
            }
            set
            {
                // Null assignments are ignored here and in the other setters, so a field cannot be
                // cleared through them.
                if (value == null) {
                return; 
                }
                SetValue(value, "Version");
            }
        }

        public string SerialNumber {
            get
            {
                return GetValue("SerialNumber");
            }
            set
            {
                if (value == null) { return; }
                SetValue(value, "SerialNumber");
            }
        }

        public string Model {
            get
            {
                return GetValue("Model");
            }
            set
            {
                if (value == null) { return; }
                SetValue(value, "Model");
            }
        }

        public string CalibrationDate {
            get
            {
                return GetValue("CalibrationDate");
            }
            set
            {
                if (value == null) { return; }
                SetValue(value, "CalibrationDate");
            }
        }

        public string HardwareVersion {
            get
            {
                return GetValue("HardwareVersion");
            }
            set
            {
                if (value == null) { return; }
                SetValue(value, "HardwareVersion");
            }
        }

        /// <summary>
        /// A missing dictionary and a missing key both read as an empty string, never null.
        /// </summary>
        private string GetValue(string fieldName)
        {
            if (_rawInfo == null) {
                return String.Empty;
            }

            try
            {
                return _rawInfo[GetKey(fieldName, _moduleId)];
            }
            catch (KeyNotFoundException)
            {
                return String.Empty;
            }
        }

        private void SetValue(string val, string fieldName)
        {
            // An instance created without data starts its own dictionary and uses index 0, so keys
            // look like Model-0.
            if (_rawInfo == null)
            {
                _moduleId = 0;
                _rawInfo = new Dictionary<string, string>();
            }

            string key = GetKey(fieldName, _moduleId);
            if (_rawInfo.ContainsKey(key))
            {
                _rawInfo.Remove(key);
            }
            _rawInfo.Add(key, val);
        }

        /// <summary>
        /// Joins the field name and index with a hyphen, so SerialNumber with module 2 gives
        /// "SerialNumber-2".
        /// </summary>
        private string GetKey(string fieldName, int moduleId)
        {
            return $"{fieldName}-{moduleId}";
        }
    }
}
