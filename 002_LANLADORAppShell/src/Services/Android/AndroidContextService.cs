/*
 * Supplies the Android context through a delegate that runs on every request, so the context is
 * looked up lazily; SetCurrentContext replaces that delegate with one that returns a fixed
 * context.
 */
using Android.Content;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidContextService : IActiveContextService
    {
        private GetContextDelegate _contextDelegate;

        public AndroidContextService(GetContextDelegate contextDelegate)
        {
            _contextDelegate = contextDelegate;
        }

        public global::Android.Content.Context GetCurrentContext()
        {
            return _contextDelegate();
        }

        public void SetCurrentContext(global::Android.Content.Context context)
        {
            _contextDelegate = () => { return context; } ;
        }
    }
}
