/*
 * Pairs with an Android Bluetooth device and waits until the bond is confirmed. Pair hands
 * BondStateWaiter the wanted state Bonded and the call that starts bonding. The waiter registers
 * for ACTION_BOND_STATE_CHANGED, starts the change, and completes when a broadcast for this device
 * reports the wanted state. A timeout fails the wait with TimeoutException and the caller's token
 * cancels it; the receiver is unregistered on every path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;

namespace LANLADOR.RoguePlatform.CoreServices.Android
{
    /// <summary>
    /// Bonds with a device and waits for its BOND_STATE_CHANGED broadcast to report it bonded.
    /// </summary>
    public class AndroidBluetoothPairingUtility
    {
        public Task Pair(Context context, BluetoothDevice device, int timeoutMs, CancellationTokenSource token)
        {
            return BondStateWaiter.Run(context, device, Bond.Bonded, timeoutMs, token, () => device.CreateBond());
        }
    }

    /// <summary>
    /// Starts a bond change and completes once the device reaches the wanted state; a timeout
    /// fails with TimeoutException.
    /// </summary>
    internal static class BondStateWaiter
    {
        public static async Task Run(Context context, BluetoothDevice device, Bond wanted, int timeoutMs, CancellationTokenSource token, Action start)
        {
            // Nothing to do when the device is already in the wanted state, and start is not
            // called.
            if (device.BondState == wanted)
                return;

            var reached = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var receiver = new BondReceiver(device, wanted, reached);
            // Registered before start so that a broadcast sent right after starting is not missed.
            context.RegisterReceiver(receiver, new IntentFilter(BluetoothDevice.ActionBondStateChanged));
            try
            {
                start();
                // The state is read again in case it reached the wanted value before any broadcast
                // arrived.
                if (device.BondState == wanted)
                    return;
                // Unlike discovery, a timeout here is an error: the wait fails with
                // TimeoutException.
                using (var timeout = new CancellationTokenSource(timeoutMs))
                using (timeout.Token.Register(() => reached.TrySetException(new TimeoutException("Bond state of " + device.Name + " did not become " + wanted))))
                using ((token == null ? CancellationToken.None : token.Token).Register(() => reached.TrySetCanceled()))
                {
                    await reached.Task;
                }
            }
            finally
            {
                context.UnregisterReceiver(receiver);
            }
        }

        private class BondReceiver : BroadcastReceiver
        {
            private readonly BluetoothDevice _device;
            private readonly Bond _wanted;
            private readonly TaskCompletionSource<bool> _reached;

            public BondReceiver(BluetoothDevice device, Bond wanted, TaskCompletionSource<bool> reached)
            {
                _device = device;
                _wanted = wanted;
                _reached = reached;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                // Broadcasts for other devices or other states are ignored; a missing bond-state
                // extra reads as None.
                if (_device.Equals(device) && intent.GetIntExtra(BluetoothDevice.ExtraBondState, (int)Bond.None) == (int)_wanted)
                    _reached.TrySetResult(true);
            }
        }
    }
}
