// Stands in for Mono.Android's Android.Content.ContentProviderClient until the data part brings it: the type the
// sync adapter's OnPerformSync takes.

namespace Android.Content
{
    public partial class ContentProviderClient : Java.Lang.Object
    {
    }
}
