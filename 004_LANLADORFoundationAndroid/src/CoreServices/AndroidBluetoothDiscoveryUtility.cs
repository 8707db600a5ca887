/*
 * Finds a nearby Bluetooth device by name using Android's discovery broadcasts. A receiver for
 * ACTION_FOUND and ACTION_DISCOVERY_FINISHED completes a shared TaskCompletionSource. Discover
 * awaits that task alongside a timeout and the caller's token, and the first of these to complete
 * decides the result. On every path, discovery is cancelled and the receiver unregistered before
 * returning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;

namespace LANLADOR.RoguePlatform.CoreServices.Android
{
    /// <summary>
    /// Finds a device in range by name: runs the adapter's discovery and listens for its FOUND
    /// broadcasts until the device shows, discovery ends, the time is up or the caller cancels.
    /// </summary>
    public class AndroidBluetoothDiscoveryUtility
    {
        public async Task<BluetoothDevice> Discover(BluetoothAdapter adapter, Context context, string name, int timeoutMs, CancellationTokenSource token)
        {
            // Continuations run asynchronously, so code after the await doesn't run inline inside
            // the receiver's OnReceive call.
            var found = new TaskCompletionSource<BluetoothDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
            var receiver = new DiscoveryReceiver(name, found);
            var filter = new IntentFilter(BluetoothDevice.ActionFound);
            filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);

            // The receiver is registered before discovery starts so that no early ACTION_FOUND
            // broadcast is missed.
            context.RegisterReceiver(receiver, filter);
            try
            {
                adapter.StartDiscovery();
                // A timeout ends with null, the same result as discovery finishing without a
                // match; only the caller's token cancels the task.
                using (var timeout = new CancellationTokenSource(timeoutMs))
                using (timeout.Token.Register(() => found.TrySetResult(null)))
                using ((token == null ? CancellationToken.None : token.Token).Register(() => found.TrySetCanceled()))
                {
                    return await found.Task;
                }
            }
            finally
            {
                adapter.CancelDiscovery();
                context.UnregisterReceiver(receiver);
            }
        }

        private class DiscoveryReceiver : BroadcastReceiver
        {
            private readonly string _name;
            private readonly TaskCompletionSource<BluetoothDevice> _found;

            public DiscoveryReceiver(string name, TaskCompletionSource<BluetoothDevice> found)
            {
                _name = name;
                _found = found;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionDiscoveryFinished)
                {
                    // Discovery ended without a match. TrySetResult leaves an earlier found device
                    // in place.
                    _found.TrySetResult(null);
                    return;
                }
                var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                // The name must match exactly, case included; the first matching device wins.
                if (device != null && device.Name == _name)
                    _found.TrySetResult(device);
            }
        }
    }
}
