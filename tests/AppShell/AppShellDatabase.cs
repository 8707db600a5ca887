/*
 * Assembles the AppShell's data side over a new SQLite file in a unique temporary folder, using
 * the app's own Bootstrapper. The constructor first sets the static ApplicationConstants: the
 * settings file, the selected organization org-acme, the server address and the URI prefix. It
 * then registers test versions of platform services, and only after that runs the Bootstrapper's
 * register steps in a fixed order. Tests resolve what they need with Get and use Until to wait on
 * commands that finish in the background. Because ApplicationConstants is static, instances share
 * it, and the AppShell collection below runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms;
using Plugin.Connectivity.Abstractions;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's data side as its Bootstrapper joins it (services, repositories, sync
    /// operations, DAL manager, business models) over a new SQLite file, with settings in a file.
    /// </summary>
    public sealed class AppShellDatabase : IDisposable
    {
        /// <summary>
        /// A fresh folder for each instance; the N format gives the Guid's 32 hex digits without
        /// dashes.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "appshell-" + Guid.NewGuid().ToString("N"));
        public readonly AtlasIoc Ioc = new AtlasIoc();
        /// <summary>
        /// Every message passed to the toast service, in the order raised, appended under a lock on
        /// this list by the Toast class below.
        /// </summary>
        public readonly List<string> Toasts = new List<string>();

        public AppShellDatabase(string mitetoBaseUrl = null)
        {
            Directory.CreateDirectory(Folder);
            // Settings go to settings.json in this instance's folder, so none carry over from
            // another instance's file.
            ApplicationConstants.AppSettings = new FileSettings(Path.Combine(Folder, "settings.json"));
            ApplicationConstants.SelectedOrganizationId = "org-acme";
            // Null unless the caller passes a Miteto server's base address.
            ApplicationConstants.MitetoBaseUrl = mitetoBaseUrl;
            ApplicationConstants.UriPrefix = "/api/v2";

            Ioc.Register<ILogger>(() => new Logger("tests"));
            // The database file lives in the same folder, so every instance works on a database
            // file of its own.
            Ioc.Register<ISqlite>(() => new SqliteFile(Path.Combine(Folder, "appshell.db3")));
            Ioc.Register<IToastNotificationService>(() => new Toast(Toasts));
            Ioc.Register<IConnectivity>(() => new Loopback());
            Ioc.Register<IRemoteNotificationService>(() => new NoPush());
            Ioc.Register<ISyncService>(() => new NoBackgroundSync());
            // The platform bootstrap registers these before the AppShell's, for the file storage client.
            Ioc.Register<LANLADOR.Foundation.Converter.IConverterService, LANLADOR.Foundation.Converter.ConverterService>();
            Ioc.Register<LANLADOR.Foundation.Common.IFoundationInterfaceService>(() =>
                new LANLADOR.Foundation.Common.FoundationInterfaceService(new RoguePlatform.TcpNode("30201", false)));

            var bootstrapper = new LANLADOR.AppShell.Views.XamarinForms.Bootstrapper(Ioc);
            bootstrapper.RegisterInjectableServices();
            bootstrapper.RegisterServices();
            bootstrapper.RegisterRepositories();
            bootstrapper.RegisterSyncOperations();
            bootstrapper.RegisterSqlDb();
            bootstrapper.RegisterDalManager();
            bootstrapper.RegisterBusinessModels();
        }

        /// <summary>
        /// Resolves from the container the constructor filled; whether each call returns a shared
        /// object or a new one depends on that type's registration.
        /// </summary>
        public T Get<T>() => Ioc.GetInstance<T>();

        /// <summary>
        /// Waits for a command that runs as async void to have stored its result.
        /// </summary>
        public static async Task Until(Func<Task<bool>> done)
        {
            // Calls done up to 100 times, waiting 50 ms after each false answer, which is about 5
            // seconds at most. If the first call returns true, it returns with no delay at all. If
            // done never turns true, it returns without throwing, so the caller's assertions must
            // still check the result.
            for (var i = 0; i < 100 && !await done(); i++)
                await Task.Delay(50);
        }

        public void Dispose()
        {
            Ioc.Reset();
        }

        /// <summary>
        /// Points the AppShell at this folder's database file. Copying the database out replaces
        /// any file already at the destination, and CopyDbContents is not supported.
        /// </summary>
        private class SqliteFile : ISqlite
        {
            private readonly string _path;
            public SqliteFile(string path) { _path = path; }
            public string GetDatabasePath() => _path;
            public string CopyDbContents() => throw new NotSupportedException();
            public void CopyDatabaseFile(string destFilePath) => File.Copy(_path, destFilePath, true);
            public string GetDbFileName() => Path.GetFileName(_path);
        }

        /// <summary>
        /// Success and failure messages go into the same list, so tests see them in the order they
        /// were raised but cannot tell which kind each was.
        /// </summary>
        private class Toast : IToastNotificationService
        {
            private readonly List<string> _shown;
            public Toast(List<string> shown) { _shown = shown; }
            public void Notify(string message) { lock (_shown) _shown.Add(message); }
            public void NotifyFail(string message) { lock (_shown) _shown.Add(message); }
        }

        /// <summary>
        /// The device has no push channel in the tests.
        /// </summary>
        private class NoPush : IRemoteNotificationService
        {
            public IRemoteNotificationContext RemoteNotificationContext => null;
            public string CurrentRegistrationToken { get; set; }
            public void RegisterToken(string deviceToken) { CurrentRegistrationToken = deviceToken; }
            /// <summary>
            /// Returns the token RegisterToken stored last, which is null until then;
            /// UnregisterAsync clears it again.
            /// </summary>
            public Task<string> RegisterAsync() => Task.FromResult(CurrentRegistrationToken);
            public Task UnregisterAsync() { CurrentRegistrationToken = null; return Task.CompletedTask; }
            public void RegisterForNotifications() { }
            public void UnRegisterNotifications() { }
        }

        /// <summary>
        /// The platform's periodic sync is not scheduled in the tests.
        /// </summary>
        private class NoBackgroundSync : ISyncService
        {
            public void InitiateSyncService(string username, string password) { }
            public void RequestSync() { }
            public void EnableAutoSync() { }
            public void DisableAutoSync() { }
            public void RemoveSync() { }
        }

        /// <summary>
        /// The tests talk only to 127.0.0.1, which is always reachable.
        /// </summary>
        private class Loopback : IConnectivity
        {
            /// <summary>
            /// Always reports a connection of type Other with no bandwidths, and the changed event
            /// drops every handler, so it never fires.
            /// </summary>
            public bool IsConnected => true;
            public System.Collections.Generic.IEnumerable<ConnectionType> ConnectionTypes => new[] { ConnectionType.Other };
            public System.Collections.Generic.IEnumerable<ulong> Bandwidths => new ulong[0];
            public event ConnectivityChangedEventHandler ConnectivityChanged { add { } remove { } }
            public void Dispose() { }
        }
    }

    /// <summary>
    /// xUnit runs the tests of this collection one at a time and never alongside other collections,
    /// since AppShellDatabase sets the static ApplicationConstants they all share.
    /// </summary>
    [CollectionDefinition("AppShell", DisableParallelization = true)]
    public class AppShellCollection
    {
    }
}
