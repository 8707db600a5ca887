/*
 * Tests the AppShell installer in three ways. The first test starts the real app through
 * AppShellHostTests.Session: it finds the carrier package that a per-test Miteto server lists,
 * then installs it onto the instrument process, whose serial number and port are passed to the app
 * through an environment variable. The async tests build a RogueSoftwareInstaller directly over a
 * paired data link to an in-process server, the Rogue class, which counts startInstall requests
 * and may answer or stay silent. They then check how the installer moves through its states. The
 * last two tests check the installer protocol's byte round trip and the lookup of a package in the
 * Android software repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Tests.Foundation;
using Gemini.Tests.Instrument;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using Plugin.Settings;
using Xunit;

namespace Gemini.Tests.AppShell
{
    /// <summary>
    /// The AppShell's installer between the Miteto stand-in, which lists a newer carrier package and serves its file, and
    /// the instrument stand-in, which reports the carrier package it has installed.
    /// </summary>
    [Collection("AppShell")]
    public class AppShellInstallerTests : IClassFixture<InstrumentProcess>, IDisposable
    {
        /// <summary>
        /// This folder holds the app's data, including the settings file written in the
        /// constructor.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("appshell-installer").FullName;
        /// <summary>
        /// The Miteto server serves files from this folder. Its catalog is written beside it, at
        /// the same path plus ".json".
        /// </summary>
        private readonly string _software = Directory.CreateTempSubdirectory("appshell-software").FullName;
        private readonly string _carrier;
        private readonly MitetoServer.Server _miteto;

        public AppShellInstallerTests(InstrumentProcess instrument)
        {
            // The serial number comes from the instrument process's own settings, so the app's
            // scan finds that instrument.
            _carrier = (string)instrument.Settings["carrierSerialNumber"];
            // The value takes the form "serial=port" and tells the app's Bluetooth layer which
            // port to open for the carrier.
            Environment.SetEnvironmentVariable(BluetoothAdapter.DevicesSetting, _carrier + "=" + instrument.Port);
            // This is the file behind the catalog's url "software/carrier.bin".
            File.WriteAllText(Path.Combine(_software, "carrier.bin"), "carrier software 1.1");
            // The catalog lists one package, rogue1.carrier at version 1.1, with no users.
            File.WriteAllText(_software + ".json", "{\"users\":[],\"software\":[{\"pkg\":\"rogue1.carrier\",\"version\":\"1.1\",\"url\":\"software/carrier.bin\",\"softwareName\":\"Rogue carrier\",\"softwareDescription\":\"Carrier software\"}]}");
            // The server's address is read back as BaseUrl, not built here.
            _miteto = MitetoServer.Server.Start(0, _software + ".json", null, _software);
            // The address is stored before any Run, so the first start already uses this server.
            new FileSettings(Path.Combine(_data, "shared_prefs", "settings.json")).AddOrUpdateValue("MitetoBaseUrl", _miteto.BaseUrl);
        }

        public void Dispose()
        {
            // The server is stopped before its catalog and files are deleted.
            _miteto.Dispose();
            File.Delete(_software + ".json");
            Directory.Delete(_software, true);
            // The app's threads may still be writing its logs there.
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }

        /// <summary>
        /// This reuses AppShellHostTests.Session so both classes drive the app the same way, but it
        /// works on this class's data folder.
        /// </summary>
        private Dictionary<string, string> Run(string waitFor, params string[] commands)
        {
            return IsolatedScenario.Run(typeof(AppShellHostTests), nameof(AppShellHostTests.Session), _data, commands, waitFor);
        }

        [Fact]
        public void AnUpdateListedByTheCloudIsInstalledOnTheInstrument()
        {
            // The run scans the carrier's serial number, gives the connection three seconds, goes
            // back home and checks for updates. It expects the catalog's "Rogue carrier" entry and
            // installs it.
            var installing = Run("Please follow the instructions on the Rogue device", "click drawer", "click Connect Rogue", "?Scan to connect", "click Scan to connect",
                "scan " + _carrier, "wait 3000", "back", "?Quick Apps", "click Check for updates", "?\"Rogue carrier\"", "click Install");
            Assert.Contains("Please follow the instructions on the Rogue device", installing["screen"]);

            // The next start reconnects by itself; the instrument now reports the listed version, so no update is left.
            var after = Run("There are no updates available at this time.", "?\"" + _carrier + "\"", "click Check for updates");
            Assert.Contains("There are no updates available at this time.", after["screen"]);
        }

        [Fact]
        public async Task AnInstallStartThatTimesOutIsNotTakenForTheRogueInstall()
        {
            // With answers false, the server's listener returns null, so the startInstall request
            // gets no reply.
            var rogue = new Rogue("10131", "10132", answers: false);

            // InstallPackage still returns true, because the unanswered start only shows up later
            // as an ERROR status.
            Assert.True(await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None));
            // This polls every 50 ms for up to 10 seconds until ERROR has been notified.
            await rogue.Until(() => rogue.Statuses.Contains(InstallerStatusType.ERROR), 10000);
            // The extra delay gives any late state change time to appear before the state is
            // checked.
            await Task.Delay(500);

            // A start that timed out leaves the installer idle, not in ROGUE_INSTALL.
            Assert.Equal(InstallerState.IDLE, rogue.Context.State);
        }

        [Fact]
        public async Task ASecondInstallIsStartedOnceTheInstallerIsIdleAgain()
        {
            var rogue = new Rogue("10141", "10142", answers: true);
            await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None);
            // An answered start moves the shared context to ROGUE_INSTALL.
            await rogue.Until(() => rogue.Context.State == InstallerState.ROGUE_INSTALL, 5000);

            // As a later scan of the installer's packages leaves it.
            rogue.Context.State = InstallerState.IDLE;
            await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None);
            // Until does not fail when its time runs out, so the count is asserted separately
            // below.
            await rogue.Until(() => rogue.Starts == 2, 5000);

            Assert.Equal(2, rogue.Starts);
        }

        [Fact]
        public async Task AnInstallQueuedWhileTheInstallerIsStartingIsStartedLater()
        {
            // The one-second delay before each answer keeps the first start pending when the
            // second InstallPackage arrives.
            var rogue = new Rogue("10171", "10172", answers: true, answerAfter: 1000);
            await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None);
            // This waits until the server has received the first startInstall, so the next call is
            // queued behind it.
            await rogue.Until(() => rogue.Starts == 1, 5000);
            await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None);
            await rogue.Until(() => rogue.Context.State == InstallerState.ROGUE_INSTALL, 5000);

            // Setting the state to IDLE lets the third call start a new install.
            rogue.Context.State = InstallerState.IDLE;
            await rogue.Installer.InstallPackage(Rogue.Bundle(), CancellationToken.None);
            await rogue.Until(() => rogue.Starts == 2, 5000);

            // The second install is started with the third, not dropped with the first's queue.
            lock (rogue.Statuses)
                Assert.Equal(3, rogue.Statuses.Count(s => s == InstallerStatusType.INSTALLING));
        }

        [Fact]
        public void APackageVersionWithAHyphenIsReadBackWhole()
        {
            // The converter is used on its own here, without a pipe or an installer.
            var converter = new InstallerProtocolConverter(new LANLADOR.AppShell.Services.Logger("tests"));
            var sent = new InstallerMessage { Command = "getVersion", Packages = new List<Package> { new Package { Model = "rogue1", Name = "carrier", Version = "1.1-rc2" } } };

            // The message is written to bytes and read straight back, and it must hold exactly one
            // package.
            var read = converter.FromBytes(converter.ToBytes(sent)).Packages.Single();

            // The version must come back as "1.1-rc2" in full, with model and name unchanged.
            Assert.Equal(new[] { "rogue1", "carrier", "1.1-rc2" }, new[] { read.Model, read.Name, read.Version });
        }

        [Fact]
        public void ADownloadedPackageWhoseNameHoldsAnUnderscoreIsFoundInTheRepository()
        {
            // The repository's files go under the data folder, which Dispose removes.
            var phone = new Phone(Path.Combine(_data, "software"));
            var repo = new LANLADOR.AppShell.Views.Android.AndroidSoftwareRepo(null, phone, new RoguePlatform.AutoConnectTests.Config(), new LANLADOR.AppShell.Services.Logger("tests"));
            var package = new Package { Model = "rogue1", Name = "my_tools", Version = "1.0" };
            // Writing one byte creates the package's file, and disposing the stream closes it
            // before Contains looks it up.
            using (var stream = repo.GetOutputStream(package))
                stream.WriteByte(1);

            Assert.True(repo.Contains(package));
        }

        /// <summary>A phone's context (its configuration says it is no Foundation device): its software repository is in the app's external files.</summary>
        private class Phone : global::Android.Content.ContextWrapper, LANLADOR.AppShell.Services.Android.IActiveContextService
        {
            private readonly string _files;
            public Phone(string files) { _files = files; }
            /// <summary>
            /// The folder is created on every call, so the repository can write into it right away.
            /// </summary>
            public override Java.IO.File GetExternalFilesDir(string type) { Directory.CreateDirectory(_files); return new Java.IO.File(_files); }
            /// <summary>
            /// The wrapper serves as its own current context, and SetCurrentContext ignores what it
            /// is given.
            /// </summary>
            public global::Android.Content.Context GetCurrentContext() => this;
            public void SetCurrentContext(global::Android.Content.Context context) { }
        }

        /// <summary>
        /// A RogueSoftwareInstaller over a pipe to a Rogue's installer service that answers startInstall, or not; its
        /// packages download and push at once, as on a Foundation device.
        /// </summary>
        private class Rogue : IInstallerService, IInstallerRestService, IPackageTransportService, IInstallerProgressNotifier
        {
            /// <summary>
            /// The installer reads this context through GetContext, and tests set its State
            /// directly to imitate a later package scan.
            /// </summary>
            public readonly InstallerContext Context = new InstallerContext(new Messenger());
            /// <summary>
            /// The installer's notifications may come from other threads, so every access locks
            /// this list.
            /// </summary>
            public readonly List<InstallerStatusType> Statuses = new List<InstallerStatusType>();
            public readonly RogueSoftwareInstaller Installer;
            /// <summary>
            /// The server thread increments this with Interlocked, and the test reads it while
            /// polling.
            /// </summary>
            public int Starts;

            public Rogue(string app, string rogue, bool answers, int answerAfter = 0)
            {
                // SimpleIoc.Default is process-wide. Unregistering first replaces the transport
                // service registered by any earlier Rogue with this instance.
                ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
                SimpleIoc.Default.Unregister<IPackageTransportService>();
                SimpleIoc.Default.Register<IPackageTransportService>(() => this);
                var logger = new LANLADOR.AppShell.Services.Logger("tests");
                // The installer and the server share one converter, so both read and write
                // messages the same way.
                var converter = new ConverterService();
                converter.RegisterType(new InstallerProtocolConverter(logger));
                // Each test passes its own pair of router ids.
                var (appRouter, rogueRouter) = PairedDataLink.JoinRouters(app, rogue);
                var server = new PipeProtocolServer<InstallerMessage, InstallerMessage>(converter);
                // The service pipe and the client pipe in the installer below use the same number,
                // which is how the two connect.
                server.SetPipe(rogueRouter.CreateServicePipe(40));
                // Every request, not only startInstall, waits answerAfter milliseconds before the
                // reply is decided.
                server.SetRequestListener(m =>
                {
                    if (m.Command == "startInstall")
                        Interlocked.Increment(ref Starts);
                    Thread.Sleep(answerAfter);
                    // A null reply is no reply: the request times out.
                    return answers ? new ResponsePointer<InstallerMessage> { Response = new InstallerMessage { Command = m.Command } } : null;
                });
                // IsFoundation true gives the download and push path of a Foundation device, and
                // this object is passed in as several of the installer's services.
                Installer = new RogueSoftwareInstaller(appRouter.CreateClientPipe(rogue, 40), new RoguePlatform.AutoConnectTests.Config { IsFoundation = true }, converter, this, null, this, null, new Messenger(), "IInstaller", this, logger);
            }

            /// <summary>
            /// The bundle holds a single package, rogue1 carrier version 1.1.
            /// </summary>
            public static InstallerPackage Bundle() =>
                new InstallerPackage { Name = "carrier", Type = PackageType.BUNDLE, Packages = new List<Package> { new Package { Model = "rogue1", Name = "carrier", Version = "1.1" } } };

            /// <summary>
            /// Until polls every 50 ms, at most ms/50 times. For example, 5000 gives 100 checks,
            /// about five seconds. It returns quietly whether or not done became true.
            /// </summary>
            public async Task Until(Func<bool> done, int ms)
            {
                for (int i = 0; i < ms / 50 && !done(); i++)
                    await Task.Delay(50);
            }

            public InstallerContext GetContext() => Context;
            /// <summary>
            /// Download and push succeed at once, so an install goes straight to the startInstall
            /// request.
            /// </summary>
            public Task<bool> DownloadPackage(bool background, Package package, CancellationToken token) => Task.FromResult(true);
            public Task<bool> PushPackage(Package p, bool background, CancellationToken token) => Task.FromResult(true);
            /// <summary>
            /// Both overloads record only the status type, and they ignore progress and errors.
            /// </summary>
            public void Notify(bool background, InstallerPackage package, InstallerStatusType type, int progress = 0, Exception error = null) { lock (Statuses) Statuses.Add(type); }
            public void Notify(bool background, Package package, InstallerStatusType type, int progress = 0, Exception error = null) { lock (Statuses) Statuses.Add(type); }
            public void Start(InstallerType type) { }
            public void Start(List<InstallerType> types) { }
            public void Stop() { }
            public void Refresh() { }
            /// <summary>
            /// Only the installer's REST and transport roles are used here, so the service calls it
            /// does not need throw.
            /// </summary>
            public Task<bool> InstallPackage(InstallerPackage package, CancellationToken token) => throw new NotSupportedException();
            public Task<List<Package>> GetPackages(CancellationToken token) => throw new NotSupportedException();
            public bool EnableDeveloperMode() => false;
            public bool DisableDeveloperMode() => false;
            public bool DeveloperModeEnabled => false;
            public bool NotificationsEnabled { get; set; }
            public string PageKey { get; set; }
        }
    }
}
