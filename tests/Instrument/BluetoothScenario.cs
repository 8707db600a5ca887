/*
 * Plays the phone side against a device reached over Bluetooth and returns what it read as strings
 * keyed by name. The Foundation manager is initialized first. Discovery waits for IOLTS and
 * IModule and a file storage client are registered before the Bluetooth connection, so
 * notifications raised while the link comes up are caught. Once the interfaces are found,
 * GeminiOlts reads the serial number, takes a self-reference and runs a loss and length test in
 * both directions. ModuleInformation then reads the licence level, and the file storage client
 * lists the root folder. Every wait is bounded by the same 15 seconds through Within.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;
using LANLADOR.Foundation.Android;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.RoguePlatform.CoreServices.Android;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;

namespace Gemini.Tests.Instrument
{
    /// <summary>
    /// The phone's side, joined as the app joins it: the Foundation manager on 004's data link creator, the
    /// Bluetooth connection service on the Android Bluetooth utility (pairing anew, as device select does),
    /// then 010's GeminiOlts and 006's file storage client on the interfaces discovery finds.
    /// Runs inside an IsolatedScenario; returns what it read, as text.
    /// </summary>
    public static class BluetoothScenario
    {
        /// <summary>
        /// One limit for every step; the connection and file-list calls also receive it in
        /// milliseconds, 15000.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        public static Dictionary<string, string> ConnectMeasureAndListFiles(string deviceName)
        {
            var results = new Dictionary<string, string>();
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // The service locator and its IMessenger registration are in place before any
            // Foundation or Gemini object is built.
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);

            var manager = FoundationManager.GetManager();
            var creator = new AndroidDataLinkCreator();
            var initialized = new ManualResetEventSlim();
            manager.SetOnInitializedCompleteListener(() => initialized.Set());
            // Initialization errors are ignored here, so a failed start shows up as the timeout
            // below.
            manager.SetOnInitializedErrorListener((message, code) => { });
            manager.Initialize(creator);
            if (!initialized.Wait(Wait))
                throw new TimeoutException("Foundation manager initialization");

            // These are registered before connecting so that an interface announced as soon as the
            // link opens is not missed.
            Task<InterfaceItem> iolts = Discovered(manager, "IOLTS");
            Task<InterfaceItem> module = Discovered(manager, "IModule");
            var interfaces = new FoundationInterfaceService(manager);
            interfaces.SetInterfaceServiceNotification(new FoundationInterfaceNotificationService(Messenger.Default));
            var files = new FileStorageClient(Messenger.Default, interfaces, new JsonConverterService { ByteEncoding = Encoding.UTF8 });

            var bluetooth = new AndroidBluetoothUtility(BluetoothAdapter.DefaultAdapter, new ContextWrapper(),
                new AndroidBluetoothDiscoveryUtility(), new AndroidBluetoothPairingUtility(), new AndroidBluetoothUnpairUtility());
            // Uses the same creator instance that was passed to manager.Initialize.
            var connection = new BluetoothConnectionService(bluetooth, creator);
            // The connection is bounded by its own 15000 ms argument and again by Within.
            Within(connection.Connect((int)Wait.TotalMilliseconds, new CancellationTokenSource(),
                new BluetoothConnectionParameters { Name = deviceName, ForceRepair = true, Pair = true }), "Bluetooth connection");

            InterfaceItem found = Within(iolts, "IOLTS discovery");
            var olts = new GeminiOlts(manager.CreateClientPipe(found.Address, found.Port));

            var info = new TaskCompletionSource<DeviceInformation>();
            olts.GetDeviceInformation(i => info.TrySetResult(i), e => info.TrySetException(e));
            results["serial"] = Within(info.Task, "device information").SerialNumber;

            // The source cancels after 15 s; only the first engine is used.
            OLTSEngine engine = Within(olts.GetEnginesAsync(new CancellationTokenSource(Wait)), "engines").First();
            // Its callback is ignored; the lines after it read engine.Wavelengths.
            olts.GetWavelengths(engine, (w, e) => { }, e => throw e);
            // Holds the same value once per wavelength, so its length matches the wavelength list
            // given with it.
            var iors = engine.Wavelengths.Select(w => 1.4682).ToList();

            // A self-reference gives the power each unit receives with only the reference cords between them.
            var references = new TaskCompletionSource<Dictionary<string, PowerTestData>>();
            olts.MeasureOltsSelfReference(engine, TestDirections.Bidirectional, iors, engine.Wavelengths, OPMType.Coupled,
                (power, length) => references.TrySetResult(power), e => references.TrySetException(e));

            // The self-reference argument is evaluated before PerformTestsAsync is called, so the
            // test starts only after the reference has arrived or Within has thrown. The length
            // references are empty.
            IList<object> measured = Within(olts.PerformTestsAsync(engine, TestTypes.Olts | TestTypes.Length, TestDirections.Bidirectional, iors,
                engine.Wavelengths, OPMType.Coupled, Within(references.Task, "self reference"), new Dictionary<string, LengthTestData>(),
                null, null, new CancellationTokenSource()), "loss test");
            foreach (LossTestData loss in measured.OfType<LossTestData>())
                results[$"loss {loss.Wavelength} {loss.TestDirection}"] = loss.LossMeasurement.ToString("R", CultureInfo.InvariantCulture);
            foreach (LengthTestData length in measured.OfType<LengthTestData>())
                results["length"] = length.MeasuredLength.ToString("R", CultureInfo.InvariantCulture);

            InterfaceItem moduleItem = Within(module, "IModule discovery");
            var moduleInformation = new ModuleInformation(manager.CreateClientPipe(moduleItem.Address, moduleItem.Port));
            var license = new TaskCompletionSource<string>();
            moduleInformation.GetLicenseLevel((level, e) => { if (e != null) license.TrySetException(e); else license.TrySetResult(level); });
            results["license"] = Within(license.Task, "licence");

            // Polls for at most 100 × 100 ms = 10 s and then lists the files even if the client
            // never became ready; the list call has its own limit.
            for (int i = 0; i < 100 && !files.IsClientReady(); i++)
                Thread.Sleep(100);
            List<FileStorageFile> listed = Within(files.GetFiles("/", CancellationToken.None, (int)Wait.TotalMilliseconds), "file list");
            // File names only, joined by commas; InstrumentTests splits on ','.
            results["files"] = string.Join(",", listed.Where(f => !f.isDirectory).Select(f => f.name));

            // Waits up to 15 s for the disconnect; the outcome is not checked.
            connection.Disconnect().Wait(Wait);
            return results;
        }

        /// <summary>
        /// Completes on the first notification that the interface was created. Removals are
        /// ignored, and later notifications leave the result unchanged.
        /// </summary>
        private static Task<InterfaceItem> Discovered(FoundationManager manager, string interfaceId)
        {
            var found = new TaskCompletionSource<InterfaceItem>();
            manager.AddOnInterfaceNotification(interfaceId, (id, address, port, created) =>
            {
                if (created)
                    found.TrySetResult(new InterfaceItem { InterfaceId = id, Address = address, Port = port });
            });
            return found.Task;
        }

        /// <summary>
        /// On timeout, throws a TimeoutException naming the step. A faulted task makes Wait throw
        /// an AggregateException that wraps the task's error.
        /// </summary>
        private static T Within<T>(Task<T> task, string step)
        {
            if (!task.Wait(Wait))
                throw new TimeoutException(step + " did not finish in " + Wait);
            return task.Result;
        }

        private static void Within(Task task, string step)
        {
            if (!task.Wait(Wait))
                throw new TimeoutException(step + " did not finish in " + Wait);
        }
    }
}
