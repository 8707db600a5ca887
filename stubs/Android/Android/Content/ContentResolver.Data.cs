// Stands in for Mono.Android's Android.Content.ContentResolver, its content part: calls on a content URI go to the
// provider of its authority (the app's [ContentProvider] class, created once per app process), and
// observers hear of changes on the main looper, as Android's content service tells them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Database;
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public partial class ContentResolver
    {
        private const string SchemeContent = "content";

        private const string PackageNamePlaceholder = "@PACKAGE_NAME@";

        private static readonly object s_providersLock = new object();
        private static readonly Dictionary<string, ContentProvider> s_providers = new Dictionary<string, ContentProvider>();
        private static readonly Dictionary<Type, ContentProvider> s_providerInstances = new Dictionary<Type, ContentProvider>();
        private static Android.App.ActivityThread s_providersApp;

        private static readonly object s_observersLock = new object();
        private static readonly List<ObserverEntry> s_observers = new List<ObserverEntry>();

        /// <summary>The provider's cursor, or null when no provider serves the URI's authority.</summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            ContentProvider provider = AcquireProvider(uri);
            return provider == null ? null : provider.Query(uri, projection, selection, selectionArgs, sortOrder);
        }

        public Uri Insert(Uri url, ContentValues values)
        {
            return ProviderOf(url, "Unknown URL ").Insert(url, values);
        }

        public int Update(Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            return ProviderOf(uri, "Unknown URI ").Update(uri, values, where, selectionArgs);
        }

        public int Delete(Uri url, string where, string[] selectionArgs)
        {
            return ProviderOf(url, "Unknown URL ").Delete(url, where, selectionArgs);
        }

        /// <summary>The provider's MIME type of the URI; null when there is no provider or it fails.</summary>
        public string GetType(Uri url)
        {
            ContentProvider provider = AcquireProvider(url);
            if (provider == null)
                return null;
            try
            {
                return provider.GetType(url);
            }
            catch (Exception e)
            {
                Android.Util.Log.Warn("ContentResolver", "Failed to get type for: " + url + " (" + e.Message + ")");
                return null;
            }
        }

        public void RegisterContentObserver(Uri uri, bool notifyDescendents, ContentObserver observer)
        {
            if (observer == null)
                throw new ArgumentNullException(nameof(observer));
            lock (s_observersLock)
            {
                s_observers.Add(new ObserverEntry(Segments(uri), notifyDescendents, observer));
            }
        }

        /// <summary>Removes every registration of the observer.</summary>
        public void UnregisterContentObserver(ContentObserver observer)
        {
            lock (s_observersLock)
            {
                s_observers.RemoveAll(e => e.Observer == observer);
            }
        }

        /// <summary>Tells, on the main looper, each observer of the URI, of a URI below it, or of a URI above it that
        /// asked for descendants; the observer that made the change only when it wants self notifications.
        /// With syncToNetwork the authority's sync adapter is asked for a sync as well.</summary>
        public void NotifyChange(Uri uri, ContentObserver observer, bool syncToNetwork)
        {
            string[] changed = Segments(uri);
            bool originatorWantsSelf = observer != null && observer.DeliverSelfNotifications();
            List<ContentObserver> targets;
            lock (s_observersLock)
            {
                targets = s_observers
                    .Where(e => e.Hears(changed))
                    .Select(e => e.Observer)
                    .Where(o => o != observer || originatorWantsSelf)
                    .Distinct()
                    .ToList();
            }
            if (targets.Count > 0)
            {
                var main = new Handler(Looper.MainLooper);
                foreach (ContentObserver target in targets)
                {
                    bool selfChange = target == observer;
                    main.Post(() => target.DispatchChange(selfChange, uri));
                }
            }
            if (syncToNetwork)
                ScheduleLocalSync(uri.Authority);
        }

        // The sync machinery's part: a local change asks the authority's sync adapter for a sync (to upload it).
        partial void ScheduleLocalSync(string authority);

        private ContentProvider ProviderOf(Uri uri, string unknown)
        {
            ContentProvider provider = AcquireProvider(uri);
            if (provider == null)
                throw new Java.Lang.IllegalArgumentException(unknown + uri);
            return provider;
        }

        private ContentProvider AcquireProvider(Uri uri)
        {
            return uri.Scheme == SchemeContent ? AcquireProvider(uri.Authority) : null;
        }

        /// <summary>The provider of the authority, created with the application context and OnCreate on first use
        /// in the running app.</summary>
        private ContentProvider AcquireProvider(string authority)
        {
            if (authority == null)
                return null;
            lock (s_providersLock)
            {
                if (s_providersApp != Android.App.ActivityThread.Current)
                {
                    s_providers.Clear();
                    s_providerInstances.Clear();
                    s_providersApp = Android.App.ActivityThread.Current;
                }
                ContentProvider provider;
                if (s_providers.TryGetValue(authority, out provider))
                    return provider;
                Context context = Context.ApplicationContext;
                Type type = FindProviderType(authority, context.PackageName);
                if (type == null)
                    return null;
                if (!s_providerInstances.TryGetValue(type, out provider))
                {
                    provider = (ContentProvider)Activator.CreateInstance(type);
                    s_providerInstances[type] = provider;
                    provider.AttachInfo(context);
                }
                s_providers[authority] = provider;
                return provider;
            }
        }

        // The [ContentProvider] class of the app or a library it references (their manifests merge) that names the
        // authority; one naming it outright comes before one naming it through the package name.
        private static Type FindProviderType(string authority, string packageName)
        {
            Android.App.ActivityThread app = Android.App.ActivityThread.Current;
            if (app == null)
                return null;
            Type placeholderMatch = null;
            foreach (Type type in app.AppTypes.Where(t => typeof(ContentProvider).IsAssignableFrom(t)))
            {
                var attribute = type.GetCustomAttribute<ContentProviderAttribute>();
                if (attribute == null || attribute.Authorities == null)
                    continue;
                if (attribute.Authorities.Contains(authority))
                    return type;
                if (placeholderMatch == null && attribute.Authorities.Any(a => a.Replace(PackageNamePlaceholder, packageName) == authority))
                    placeholderMatch = type;
            }
            return placeholderMatch;
        }

        // The authority and then the path segments: the levels of Android's observer tree.
        private static string[] Segments(Uri uri)
        {
            var segments = new List<string> { uri.Authority };
            segments.AddRange(uri.PathSegments);
            return segments.ToArray();
        }

        private sealed class ObserverEntry
        {
            public ObserverEntry(string[] segments, bool notifyForDescendants, ContentObserver observer)
            {
                Segments = segments;
                NotifyForDescendants = notifyForDescendants;
                Observer = observer;
            }

            public string[] Segments { get; }
            public bool NotifyForDescendants { get; }
            public ContentObserver Observer { get; }

            // A change to this URI or below it reaches an observer of the URI (below only when it asked for
            // descendants); a change above it reaches it always.
            public bool Hears(string[] changed)
            {
                int common = Math.Min(Segments.Length, changed.Length);
                for (int i = 0; i < common; i++)
                {
                    if (Segments[i] != changed[i])
                        return false;
                }
                return changed.Length <= Segments.Length || NotifyForDescendants;
            }
        }
    }
}
