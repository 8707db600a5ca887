// Stands in for Mono.Android's Android.Content.ContentProviderClient: a hold on the provider of one authority,
// as the sync machinery hands it to a sync adapter.

namespace Android.Content
{
    public partial class ContentProviderClient : Java.Lang.Object
    {
        internal ContentProviderClient(ContentProvider provider)
        {
            LocalContentProvider = provider;
        }

        /// <summary>The provider, which runs in this process.</summary>
        public ContentProvider LocalContentProvider { get; private set; }

        public bool Release()
        {
            if (LocalContentProvider == null)
                throw new Java.Lang.IllegalStateException("Already released");
            LocalContentProvider = null;
            return true;
        }
    }
}
