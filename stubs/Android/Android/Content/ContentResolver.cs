// Stands in for Mono.Android's Android.Content.ContentResolver, main part: sync requests. An account's sync for
// an authority runs the app's sync adapter: the [Service] whose filter holds "android.content.SyncAdapter" is
// created and bound, and its adapter's OnPerformSync runs on a sync thread, as on Android. Periodic syncs and
// the automatic flag are kept; a periodic sync runs again each period while its process lives. The provider
// part (query, insert, observers) is in ContentResolver.Data.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        public const string SyncExtrasExpedited = "expedited";
        public const string SyncExtrasManual = "force";
        public const string SyncExtrasUpload = "upload";
        public const string SyncAdapterAction = "android.content.SyncAdapter";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, int> s_syncable = new Dictionary<string, int>();
        private static readonly Dictionary<string, bool> s_automatic = new Dictionary<string, bool>();
        private static readonly Dictionary<string, PeriodicSync> s_periodic = new Dictionary<string, PeriodicSync>();
        private static readonly List<SyncInfo> s_current = new List<SyncInfo>();

        public ContentResolver(Context context)
        {
            Context = context;
        }

        /// <summary>The context whose resolver this is.</summary>
        public Context Context { get; }

        private static string Key(Account account, string authority)
        {
            return account == null ? authority : account.Type + "/" + account.Name + "/" + authority;
        }

        public static void SetIsSyncable(Account account, string authority, int syncable)
        {
            lock (s_lock)
                s_syncable[Key(account, authority)] = syncable;
        }

        public static int GetIsSyncable(Account account, string authority)
        {
            lock (s_lock)
                return s_syncable.TryGetValue(Key(account, authority), out int syncable) ? syncable : -1;
        }

        public static void SetSyncAutomatically(Account account, string authority, bool sync)
        {
            lock (s_lock)
                s_automatic[Key(account, authority)] = sync;
        }

        public static bool GetSyncAutomatically(Account account, string authority)
        {
            lock (s_lock)
                return s_automatic.TryGetValue(Key(account, authority), out bool sync) && sync;
        }

        /// <summary>
        /// This stub keeps one periodic sync per account and authority, so a second call replaces
        /// the first whatever its extras, and RemovePeriodicSync ignores extras. Android keeps a
        /// separate periodic sync for each set of extras.
        /// </summary>
        public static void AddPeriodicSync(Account account, string authority, Bundle extras, long pollFrequency)
        {
            lock (s_lock)
            {
                string key = Key(account, authority);
                if (s_periodic.TryGetValue(key, out PeriodicSync old))
                    old.Timer.Dispose();
                var sync = new PeriodicSync(account, authority, extras, pollFrequency);
                sync.Timer = new Timer(_ => { if (GetSyncAutomatically(account, authority)) RequestSync(account, authority, extras); },
                    null, TimeSpan.FromSeconds(pollFrequency), TimeSpan.FromSeconds(pollFrequency));
                s_periodic[key] = sync;
            }
        }

        public static void RemovePeriodicSync(Account account, string authority, Bundle extras)
        {
            lock (s_lock)
            {
                if (s_periodic.TryGetValue(Key(account, authority), out PeriodicSync sync))
                {
                    sync.Timer.Dispose();
                    s_periodic.Remove(Key(account, authority));
                }
            }
        }

        public static IList<PeriodicSync> GetPeriodicSyncs(Account account, string authority)
        {
            lock (s_lock)
                return s_periodic.Values.Where(p => Equals(p.Account, account) && p.Authority == authority).ToList();
        }

        public static IList<SyncInfo> CurrentSyncs
        {
            get { lock (s_lock) return s_current.ToList(); }
        }

        /// <summary>Runs the app's sync adapter for the account and authority on a sync thread (not when marked not syncable).</summary>
        public static void RequestSync(Account account, string authority, Bundle extras)
        {
            ActivityThread thread = ActivityThread.Current;
            if (thread == null || GetIsSyncable(account, authority) == 0)
                return;
            var intent = new Intent(SyncAdapterAction);
            Android.App.Service service = thread.GetService(intent);
            AbstractThreadedSyncAdapter adapter = (service?.OnBind(intent) as AbstractThreadedSyncAdapter.SyncBinder)?.Adapter;
            if (adapter == null)
                return;
            var info = new SyncInfo(account, authority);
            lock (s_lock)
                s_current.Add(info);
            // Each request starts its own task at once, so two requests for the same account and
            // authority can run at the same time. Android runs one sync for that pair at a time
            // and holds or merges the others.
            Task.Run(() =>
            {
                try
                {
                    // The adapter gets no provider client here, and its SyncResult is dropped.
                    // Android passes a client for the authority and reads the result to schedule
                    // retries.
                    adapter.OnPerformSync(account, extras ?? new Bundle(), authority, null, new SyncResult());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("E/SyncManager: sync of " + authority + " failed: " + e);
                }
                finally
                {
                    lock (s_lock)
                        s_current.Remove(info);
                }
            });
        }

        /// <summary>Forgets every sync setting and stops the periodic syncs (a new app starts in this process).</summary>
        internal static void ResetSync()
        {
            lock (s_lock)
            {
                foreach (PeriodicSync sync in s_periodic.Values)
                    sync.Timer.Dispose();
                s_periodic.Clear();
                s_syncable.Clear();
                s_automatic.Clear();
                s_current.Clear();
            }
        }
    }

    public class PeriodicSync : Java.Lang.Object
    {
        internal PeriodicSync(Account account, string authority, Bundle extras, long period)
        {
            Account = account;
            Authority = authority;
            Extras = extras;
            Period = period;
        }

        public Account Account { get; }
        public string Authority { get; }
        public Bundle Extras { get; }
        public long Period { get; }
        internal Timer Timer { get; set; }
    }

    public class SyncInfo : Java.Lang.Object
    {
        internal SyncInfo(Account account, string authority)
        {
            Account = account;
            Authority = authority;
            StartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public Account Account { get; }
        public string Authority { get; }

        /// <summary>When the sync started, in milliseconds since 1970.</summary>
        public long StartTime { get; }
    }

    /// <summary>The counts and flags a sync adapter reports.</summary>
    public class SyncResult : Java.Lang.Object
    {
        public SyncStats Stats { get; } = new SyncStats();
        public bool DatabaseError { get; set; }
        public bool TooManyDeletions { get; set; }
        public bool FullSyncRequested { get; set; }

        /// <summary>
        /// TooManyDeletions is not counted here, though Android treats it as a hard error that
        /// HasError reports.
        /// </summary>
        public bool HasError
        {
            get { return DatabaseError || Stats.NumIoExceptions > 0 || Stats.NumAuthExceptions > 0 || Stats.NumParseExceptions > 0; }
        }
    }

    public class SyncStats : Java.Lang.Object
    {
        public long NumAuthExceptions { get; set; }
        public long NumIoExceptions { get; set; }
        public long NumParseExceptions { get; set; }
        public long NumInserts { get; set; }
        public long NumUpdates { get; set; }
        public long NumDeletes { get; set; }
        public long NumEntries { get; set; }
        public long NumSkippedEntries { get; set; }
    }

    /// <summary>The base of an app's sync adapter; SyncAdapterBinder is what its service's OnBind hands the sync manager.</summary>
    public abstract class AbstractThreadedSyncAdapter : Java.Lang.Object
    {
        private readonly SyncBinder _binder;

        protected AbstractThreadedSyncAdapter(Context context, bool autoInitialize)
        {
            Context = context;
            _binder = new SyncBinder(this);
        }

        public Context Context { get; }

        public IBinder SyncAdapterBinder
        {
            get { return _binder; }
        }

        public abstract void OnPerformSync(Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult);

        internal sealed class SyncBinder : Binder
        {
            public SyncBinder(AbstractThreadedSyncAdapter adapter)
            {
                Adapter = adapter;
            }

            public AbstractThreadedSyncAdapter Adapter { get; }
        }
    }
}
