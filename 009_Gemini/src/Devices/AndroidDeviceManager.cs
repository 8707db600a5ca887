/*
 * Adds no behaviour to BaseDeviceManager: the constructor passes the logger, manager and messenger
 * to the base and does not use the application context.
 */
namespace Gemini.Devices {
    using Android.Content;
    using LANLADOR.Foundation.Common;
    using GalaSoft.MvvmLight.Messaging;
    using Gemini.Devices;
    using Gemini.Services;

    public class AndroidDeviceManager : BaseDeviceManager {
        public AndroidDeviceManager(Context applicationContext, ILogger logger, IFoundationManager manager,IMessenger messenger): base(logger, manager,messenger) {
        }
    }
}
