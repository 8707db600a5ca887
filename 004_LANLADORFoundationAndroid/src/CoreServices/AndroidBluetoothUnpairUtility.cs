using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;

namespace LANLADOR.RoguePlatform.CoreServices.Android
{
    /// <summary>
    /// Removes a bond through the device's hidden removeBond method and waits until it is gone.
    /// </summary>
    public class AndroidBluetoothUnpairUtility
    {
        public Task Unpair(Context context, BluetoothDevice device, int timeoutMs, CancellationTokenSource token)
        {
            return BondStateWaiter.Run(context, device, Bond.None, timeoutMs, token,
                () => device.Class.GetMethod("removeBond").Invoke(device));
        }
    }
}
