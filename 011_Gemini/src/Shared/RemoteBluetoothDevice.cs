/*
 * Converts a device's name, address and extra string parameters to and from one JSON string map
 * through JSONFormatter. Name and address sit under the keys name and address beside the other
 * entries. On reading, those two keys are removed again, so AdditionalParameters holds only the
 * remaining entries.
 */
using LANLADOR.Foundation.Common;
using System;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public class RemoteBluetoothDevice
    {
        private const string NAME_KEY = "name";
        private const string ADDRESS_KEY = "address";

        public string Name { get; set; }

        public string Address { get; set; }

        public Dictionary<string, string> AdditionalParameters { get; set; }

        public string ToTransportableFormat()
        {
            // At least one of name or address must be set; with both null the method throws
            // instead of emitting a map without them.
            if (Name == null && Address == null)
            {
                throw new ArgumentNullException();
            }

            // A non-null AdditionalParameters dictionary is filled in place, so after the call it
            // also contains the name and address entries.
            Dictionary<string, string> parameters = AdditionalParameters ?? new Dictionary<string, string>();

            if (Name != null)
            {
                // Removing first lets Name overwrite any extra entry with the same key, since Add
                // throws on a duplicate key.
                if (parameters.ContainsKey(NAME_KEY))
                {
                    parameters.Remove(NAME_KEY);
                }
                parameters.Add(NAME_KEY, Name);
            }

            if (Address != null)
            {
                if (parameters.ContainsKey(ADDRESS_KEY))
                {
                    parameters.Remove(ADDRESS_KEY);
                }
                parameters.Add(ADDRESS_KEY, Address);
            }

            return JSONFormatter.ToString(parameters);
        }

        public static RemoteBluetoothDevice FromTransportableFormat(string format)
        {
            Dictionary<string, string> parameters = JSONFormatter.FromString(format);

            // Either key alone is enough; a map with neither is rejected with ArgumentException.
            if (!parameters.ContainsKey(NAME_KEY) && !parameters.ContainsKey(ADDRESS_KEY))
            {
                throw new ArgumentException("Missing name or address: One is required.");
            }

            RemoteBluetoothDevice device = new RemoteBluetoothDevice();

            if (parameters.ContainsKey(NAME_KEY))
            {
                device.Name = parameters[NAME_KEY];
                parameters.Remove(NAME_KEY);
            }

            if (parameters.ContainsKey(ADDRESS_KEY))
            {
                device.Address = parameters[ADDRESS_KEY];
                parameters.Remove(ADDRESS_KEY);
            }

            // The parsed dictionary, minus the two removed keys, becomes AdditionalParameters.
            device.AdditionalParameters = parameters;

            return device;
        }
    }
}
