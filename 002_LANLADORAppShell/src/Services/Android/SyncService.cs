/*
 * Hosts the app's SyncAdapter so the Android sync framework can bind to it. The adapter is created
 * once in a static field and reused by every service instance. OnBind rebuilds it if that field is
 * still null and returns its binder.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace LANLADOR.AppShell.Services.Android
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "android.content.SyncAdapter" })]
    [MetaData("android.content.SyncAdapter", Resource = "@xml/syncadapter")]
    public class SyncService : Service
    {
        volatile bool _isInitialized;
        // The field is static, so a single adapter is shared across service instances. The
        // _isInitialized flag, however, belongs to each instance.
        private static SyncAdapter _syncAdapter;

        public SyncService()
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Initialize();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override IBinder OnBind(Intent intent)
        {
            if (_syncAdapter == null)
            {
                // The flag is cleared so Initialize cannot skip creation while the shared adapter
                // is missing. This guarantees a non-null binder is returned.
                _isInitialized = false;
                Initialize();
            }
            return _syncAdapter.SyncAdapterBinder;
        }

        private void Initialize()
        {
            if (_isInitialized)
                return;

            _syncAdapter = new SyncAdapter(Application.Context, true);
            _isInitialized = true;
        }
    }
}
