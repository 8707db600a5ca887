/*
 * Defines a readable and settable current Android Context, plus a delegate type that returns one.
 */
using Android.Content;

namespace LANLADOR.AppShell.Services.Android {
    public delegate Context GetContextDelegate();
    public interface IActiveContextService {
        Context GetCurrentContext();
        void SetCurrentContext(Context context);
    }
}
