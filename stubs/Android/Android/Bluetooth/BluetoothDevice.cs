// Stands in for Mono.Android's Android.Bluetooth.BluetoothDevice: a device in range (from the adapter's
// setting), its bond state and its RFCOMM sockets.
using System;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        internal BluetoothDevice(string name, string address, string host, int port)
        {
            Name = name;
            Address = address;
            Host = host;
            Port = port;
        }

        public string Name { get; }

        public string Address { get; }

        internal string Host { get; }

        internal int Port { get; }

        public Bond BondState
        {
            get { return BluetoothAdapter.IsBonded(Address) ? Bond.Bonded : Bond.None; }
        }

        /// <summary>Bonds at once (the user accepts) and broadcasts BONDING then BONDED.</summary>
        public bool CreateBond()
        {
            if (BondState == Bond.Bonded)
                return false;
            BroadcastBondState(Bond.Bonding, Bond.None);
            BluetoothAdapter.SetBonded(Address, true);
            BroadcastBondState(Bond.Bonded, Bond.Bonding);
            return true;
        }

        /// <summary>The hidden removeBond(), reached through reflection (Class.GetMethod) as on Android.</summary>
        private Java.Lang.Object RemoveBond()
        {
            if (BondState == Bond.Bonded)
            {
                BluetoothAdapter.SetBonded(Address, false);
                BroadcastBondState(Bond.None, Bond.Bonded);
            }
            return null;
        }

        /// <summary>
        /// The UUID is ignored, and the socket is built from this device alone. Android finds the
        /// service for the UUID through an SDP lookup on the remote device.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(this);
        }

        private void BroadcastBondState(Bond state, Bond previous)
        {
            Context.Broadcast(new Intent(ActionBondStateChanged)
                .PutExtra(ExtraDevice, this)
                .PutExtra(ExtraBondState, (int)state)
                .PutExtra(ExtraPreviousBondState, (int)previous));
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothDevice other && string.Equals(other.Address, Address, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Address);
        }

        public override string ToString()
        {
            return Address;
        }
    }
}
