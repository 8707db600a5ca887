/*
 * Sets up the Android application process: it initializes Xamarin.Forms, points the common service
 * locator at the SimpleIoc container and prepares the barcode scanner, then runs the
 * Bootstrapper's lighter MiniInit. The class also registers itself for activity lifecycle
 * callbacks, so that the first non-splash activity to be created or started triggers the full
 * Bootstrapper.Run. The static wasInBackground flag links OnTrimMemory and OnActivityResumed: the
 * Bluetooth OBEX intent is unregistered when the UI is hidden and registered again on the next
 * resume.
 */
using System;
using Android.App;
using Android.Runtime;
using CommonServiceLocator;
using Gemini.Services;
using GalaSoft.MvvmLight.Ioc;
using ZXing.Mobile;

namespace Gemini
{
    [Application]
    public class App : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Xamarin.Android calls this constructor to wrap the Java-side object; the base class does
        /// all the work.
        /// </summary>
        public App(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Xamarin.Forms.Forms.Init(this, null);
            // With this registration, the callback methods below run for every activity in the
            // process.
            RegisterActivityLifecycleCallbacks(this);

            // This must come before any ServiceLocator.Current lookup, including the ones in
            // OnActivityResumed and OnTrimMemory.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            #region ZXing.NET.Mobile
            MobileBarcodeScanner.Initialize(this);
            #endregion

            // Make sure not to double-init the Bootstrapper
            if (!Bootstrapper.IsInitialized && !Bootstrapper.MiniInited) {
                Console.WriteLine($"BootstrapperDebug {this.GetType()}.OnCreate about to call BootStrapper.MiniInit at {DateTime.Now}  [A]");
                var bootstrapper = new Bootstrapper();
                bootstrapper.MiniInit();
            }
        }

        public override void OnTerminate()
        {
        }


        #region IActivityLifecycleCallbacks implementation

        public void OnActivityCreated(Android.App.Activity activity, Android.OS.Bundle savedInstanceState)
        {
            // The splash activity is skipped; OnActivityStarted repeats this guard, so whichever
            // of the two callbacks comes first calls Run.
            if (!activity.ComponentName.ShortClassName.Contains("SplashActivity") && !Bootstrapper.IsInitialized) {
                Console.WriteLine($"BootstrapperDebug {this.GetType()}.OnActivityCreated about to call BootStrapper.Run at {DateTime.Now}  [B]");
                var bootstrapper = new Bootstrapper();
                bootstrapper.Run();
            }
        }

        public void OnActivityDestroyed(Android.App.Activity activity)
        {
        }

        public void OnActivityPaused(Android.App.Activity activity)
        {
        }

        public void OnActivityResumed(Android.App.Activity activity)
        {
            // The AppShell's toast service (a sync failure, for one) shows its toasts over the activity in front.
            (ServiceLocator.Current.GetInstance<LANLADOR.AppShell.Services.Interfaces.IToastNotificationService>() as LANLADOR.AppShell.Services.Android.ToastNotificationService)?.Init(activity);
            // Only the first resume after a UiHidden trim registers the intent again.
            if (wasInBackground) {
                wasInBackground = false;
                CommonServiceLocator.ServiceLocator.Current.GetInstance<BluetoothFileTransferObexService>()?.RegisterIntent();
            }
        }

        public void OnActivitySaveInstanceState(Android.App.Activity activity, Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted(Android.App.Activity activity)
        {
            if (!activity.ComponentName.ShortClassName.Contains("SplashActivity") && !Bootstrapper.IsInitialized) {
                Console.WriteLine($"BootstrapperDebug {this.GetType()}.OnActivityStarted about to call BootStrapper.Run at {DateTime.Now} [C]");
                var bootstrapper = new Bootstrapper();
                bootstrapper.Run();
            }
        }

        public void OnActivityStopped(Android.App.Activity activity)
        {
        }



        public override void OnTrimMemory(Android.Content.TrimMemory level)
        {
            // UiHidden means that all of the app's UI is no longer visible, so the app has moved
            // to the background.
            if (level == Android.Content.TrimMemory.UiHidden) {
                wasInBackground = true;
                CommonServiceLocator.ServiceLocator.Current.GetInstance<BluetoothFileTransferObexService>()?.UnregisterIntent();
            }
            base.OnTrimMemory(level);
        }

        public override void OnLowMemory()
        {
        }

        /// <summary>
        /// This flag is static and public, so it is shared across instances and can be read or
        /// written outside this class.
        /// </summary>
        public static bool wasInBackground = false;


        #endregion
    }
}
