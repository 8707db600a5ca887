// Stands in for Xamarin.Forms.Platform.Android's Forms class: Init gives Xamarin.Forms its platform services
// on the Android host (the main looper, timers, the system styles, named sizes, streams, opening a URI as an
// ACTION_VIEW intent), so pages are created, bound and navigated with no renderer drawing them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone; the real Init chooses Tablet when the smallest screen
            // width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            Ticker.SetDefault(new LooperTicker());
            IsInitialized = true;
        }

        /// <summary>Undoes Init and forgets the Forms application (a new app starts in this process).</summary>
        public static void Reset()
        {
            IsInitialized = false;
            Context = null;
            Application.ClearCurrent();
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient s_client = new HttpClient();

            public bool IsInvokeRequired
            {
                get { return !Looper.MainLooper.IsCurrentThread; }
            }

            public OSAppTheme RequestedTheme
            {
                // This is always Light, whatever the system's night mode, unlike the real service,
                // which reads the UI mode.
                get { return OSAppTheme.Light; }
            }

            public string RuntimePlatform
            {
                get { return Device.Android; }
            }

            public void BeginInvokeOnMainThread(Action action)
            {
                new Handler(Looper.MainLooper).Post(action);
            }

            public Ticker CreateTicker()
            {
                return new LooperTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return Android.Runtime.AppAssemblies.All.ToArray();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>Android's text sizes in sp.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                // Every name gives Color.Default; the real service resolves Android's named system
                // colours.
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                HttpResponseMessage response = await s_client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new FolderStorage(Path.Combine(Android.Content.Context.DataFolder, "files", ".isolated"));
            }

            /// <summary>Another app (the browser) opens the URI: an ACTION_VIEW intent.</summary>
            public void OpenUriAction(Uri uri)
            {
                var intent = new Intent(Intent.ActionView);
                // The URI goes in as an extra named "uri" rather than as the intent's data, which
                // the real service sets with Uri.Parse.
                intent.PutExtra("uri", uri.ToString());
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
            }

            /// <summary>Runs the callback on the main looper each interval while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (!callback())
                        timer.Dispose();
                    else
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
                Android.App.ActivityThread.Current?.CurrentActivity?.Finish();
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures 0 by 0, since no native view exists to measure.
                return new SizeRequest(new Size(0, 0));
            }
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The size is fixed at 1080 by 1920 pixels at scale 3 (360 by 640 units); the real
            /// info reads the display metrics and follows rotation.
            /// </summary>
            public override Size PixelScreenSize
            {
                get { return new Size(1080, 1920); }
            }

            public override Size ScaledScreenSize
            {
                get { return new Size(360, 640); }
            }

            public override double ScalingFactor
            {
                get { return 3; }
            }
        }

        /// <summary>Animation frames every 16 ms on the main looper.</summary>
        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                // A thread-pool timer posts a frame every 16 ms whatever the display does; the
                // real ticker is driven by Android's animation frames.
                _timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The styles behind Device.Styles, at Android's sizes.</summary>
        private sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                resources[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
                resources[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
                resources[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
                resources[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
                resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
                resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
                return resources;
            }

            private static Style LabelStyle(NamedSize size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
                return style;
            }
        }

        /// <summary>Xamarin.Forms' cache store (downloaded images) over a folder.</summary>
        private sealed class FolderStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public FolderStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            private string Full(string path) { return Path.Combine(_root, path); }

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) { return Task.FromResult(Directory.Exists(Full(path))); }
            public Task<bool> GetFileExistsAsync(string path) { return Task.FromResult(File.Exists(Full(path))); }
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) { return Task.FromResult((DateTimeOffset)File.GetLastWriteTimeUtc(Full(path))); }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}
