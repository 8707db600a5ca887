using Android.App;
using Android.Content;
using Android.OS;
using Gemini.DependencyInjection;

namespace Gemini.Services
{
    /// <summary>
    /// Hands Android the app's sync adapter, the one the start created, so requested syncs of the
    /// "com.lanlador.gemini" authority run it. The adapter's authority comes from the
    /// xml/syncadapter resource.
    /// </summary>
    [Service(Name = "com.lanlador.gemini.SyncService", Exported = true)]
    [IntentFilter(new[] { "android.content.SyncAdapter" })]
    [MetaData("android.content.SyncAdapter", Resource = "@xml/syncadapter")]
    public class SyncService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return SimpleDI.Instance.Get<SyncAdapter>().SyncAdapterBinder;
        }
    }
}
