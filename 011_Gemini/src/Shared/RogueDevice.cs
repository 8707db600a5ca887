/*
 * Holds a device's name, address, serial number and TurboModule, and converts the first three to
 * and from a JSON string map. Name is the one required field. Without it, ToTransportableFormat
 * returns null, FromTransportableFormat returns null, ToString falls back to the base text and
 * Matches returns false. Clone builds a new instance field by field.
 */
using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class RogueDevice
    {
        private const string NAME_KEY = "name";
        private const string ADDRESS_KEY = "address";
        private const string SERIAL_NUMBER_KEY= "serial_number";

        public RogueDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }
        public RogueDevice() { }

        public string Name { get; set; }
        public string Address { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// ToTransportableFormat does not write this module, so it is lost in a round trip through
        /// the string format.
        /// </summary>
        public TurboModule TheTurboModule { get; set; }

        public string ToTransportableFormat()
        {
            // A null or empty name yields null rather than an exception, unlike the Bluetooth
            // device conversion.
            if (string.IsNullOrEmpty(Name))
            {
                return null;
            }

            Dictionary<string, string> parameters =  new Dictionary<string, string>();

            parameters.Add(NAME_KEY, Name);

            // Empty address and serial number are left out of the map. Reading the string back
            // gives null for them, not an empty string.
            if (!string.IsNullOrEmpty(Address))
            {
                parameters.Add(ADDRESS_KEY, Address);
            }

            if (!string.IsNullOrEmpty(SerialNumber))
            {
                parameters.Add(SERIAL_NUMBER_KEY, SerialNumber);
            }

            return JSONFormatter.ToString(parameters);
        }

        public static RogueDevice FromTransportableFormat(string format)
        {
            Dictionary<string, string> parameters = JSONFormatter.FromString(format);

            // A null parse result and a map without a name both yield null, so callers must check
            // the result.
            if (parameters == null)
            {
                return null;
            }

            if (!parameters.ContainsKey(NAME_KEY))
            {
                return null;
            }

            RogueDevice device = new RogueDevice();

            // Only the name is required here; the address and serial number keys are each
            // optional.
            device.Name = parameters[NAME_KEY];
            if (parameters.ContainsKey(ADDRESS_KEY))
            {
                device.Address = parameters[ADDRESS_KEY];
            }
            if (parameters.ContainsKey(SERIAL_NUMBER_KEY))
            {
                device.SerialNumber = parameters[SERIAL_NUMBER_KEY];
            }

            return device;
        }

        public override string ToString()
        {
            if (ValidateFields())
            {
                // Example: Name "Probe" with an empty Address gives "Probe"; with Address "A1" it
                // gives "Probe [A1]".
                if (String.IsNullOrEmpty(Address))
                {
                    return String.Format("{0}", Name);
                }
                else
                {
                    return String.Format("{0} [{1}]", Name, Address);
                }
            }
            else
            {
                // A device without a name falls back to object's ToString, which gives the type
                // name.
                return base.ToString();
            }
        }

        public bool Matches(string name)
        {
            if (!ValidateFields())
            {
                return false;
            }

            // string.Equals(string) compares ordinally and is case-sensitive; a null argument
            // gives false.
            return Name.Equals(name);
        }

        /// <summary>
        /// Validity rests on the name alone; address and serial number may be empty.
        /// </summary>
        private bool ValidateFields()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            return true;
        }

        public static RogueDevice Clone(RogueDevice source)
        {
            // source must not be null, since its properties are read without a check.
            RogueDevice device = new RogueDevice();

            // Each set string is copied character by character into a new string, while empty
            // source fields stay null on the clone.
            if (!String.IsNullOrEmpty(source.Address))
            {
                char[] addressChars = new char[source.Address.Length];
                source.Address.CopyTo(0, addressChars, 0, addressChars.Length);
                device.Address = new String(addressChars);
            }

            if (!String.IsNullOrEmpty(source.Name))
            {
                char[] nameChars = new char[source.Name.Length];
                source.Name.CopyTo(0, nameChars, 0, nameChars.Length);
                device.Name = new String(nameChars);
            }

            if (!String.IsNullOrEmpty(source.SerialNumber))
            {
                char[] serialNumberChars = new char[source.SerialNumber.Length];
                source.SerialNumber.CopyTo(0, serialNumberChars, 0, serialNumberChars.Length);
                device.SerialNumber = new string(serialNumberChars);
            }

            if (source.TheTurboModule != null)
            {
                // The module goes through TurboModule.Clone instead of assigning the same
                // reference.
                device.TheTurboModule = TurboModule.Clone(source.TheTurboModule);
            }

            return device;
        }
    }
}
