// The instrument stand-in: the Rogue carrier with its Gemini optical module. It runs a Foundation node,
// takes phone links on 127.0.0.1 (each connection one data link, framed as 004's data links are), and
// serves IOLTS, IOPM, IOLS, IModule, IInstaller, IBulkFileStorage and IRogueDeviceLogFetchService (its own log: the
// line it prints and its Foundation node's), and IMPOSwitch when its settings join an MPO switch.
//   dotnet run --project stubs/Instrument [-- <settings.json>]      (default: instrument.json beside the program)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LANLADOR.Foundation.Android;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using System.Text;

namespace Instrument
{
    public static class Program
    {
        public const int IOLTS_PORT = 20;
        public const int IOPM_PORT = 21;
        public const int IOLS_PORT = 22;
        public const int IMODULE_PORT = 30;
        public const int IINSTALLER_PORT = 31;
        public const int IBULKFILESTORAGE_PORT = 40;
        public const int IMPOSWITCH_PORT = 23;
        public const int ILOGFETCH_PORT = 32;

        public static int Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "instrument.json");
            InstrumentSettings settings = InstrumentSettings.Load(settingsPath);
            // The instrument's own log: its Foundation node's lines and the line it prints.
            var log = new StringWriter();
            TextWriter logWriter = TextWriter.Synchronized(log);
            Logger.GetLogger().SetOutput(logWriter);

            var ready = new ManualResetEventSlim();
            var manager = FoundationManager.GetManager();
            var creator = new ListenerDataLinkCreator();
            manager.SetOnInitializedCompleteListener(() => ready.Set());
            manager.SetOnInitializedErrorListener((message, code) => Console.Error.WriteLine("Foundation failed to start: {0} ({1})", message, code));
            manager.Initialize(creator);
            if (!ready.Wait(10000))
            {
                Console.Error.WriteLine("Foundation did not start.");
                return 1;
            }

            var module = new GeminiModule(settings);
            module.Serve(manager.CreateServicePipe("IOLTS", IOLTS_PORT, settings.Description));
            module.Serve(manager.CreateServicePipe("IOPM", IOPM_PORT, settings.Description));
            module.Serve(manager.CreateServicePipe("IOLS", IOLS_PORT, settings.Description));
            JsonService.Serve(manager.CreateServicePipe("IModule", IMODULE_PORT, settings.Model), new ModuleService(settings).Handle);
            JsonService.Serve(manager.CreateServicePipe("IInstaller", IINSTALLER_PORT, settings.Model), new InstallerService(settings).Handle);
            if (settings.MpoSwitchChannels > 0)
                JsonService.Serve(manager.CreateServicePipe("IMPOSwitch", IMPOSWITCH_PORT, settings.Description), new MpoSwitchService(settings.MpoSwitchChannels, module.MpoChannelSet).Handle);
            var bulkConverter = new ConverterService { DefaultService = new JsonConverterService { ByteEncoding = Encoding.UTF8 } };
            bulkConverter.RegisterType(new BulkPacketForms());
            new FileStorageService(settings.StorageFolder, bulkConverter)
                .Serve(manager.CreateServicePipe("IBulkFileStorage", IBULKFILESTORAGE_PORT, settings.CarrierSerialNumber));
            // The synchronized writer locks itself while it writes.
            JsonService.Serve(manager.CreateServicePipe("IRogueDeviceLogFetchService", ILOGFETCH_PORT, settings.CarrierSerialNumber),
                new LogFetchService(() => { lock (logWriter) return log.ToString(); }).Handle, LogFetchService.COMMAND_FIELD);

            int port = creator.Listen(settings.Port);
            // The first line tells whoever started the stand-in where it listens.
            string listening = string.Format("Instrument {0} listening on 127.0.0.1:{1} (node {2})", settings.SerialNumber, port, FoundationManager.GetRouter().GetAddress());
            Console.WriteLine(listening);
            logWriter.WriteLine(listening);
            Console.Out.Flush();

            // Runs until stopped (Ctrl-C or a termination signal).
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            creator.StopDataLinkWatcher();
            return 0;
        }
    }

    /// <summary>
    /// Accepts phone connections on 127.0.0.1 and adds each as a data link to the Foundation router.
    /// </summary>
    public class ListenerDataLinkCreator : IDataLinkCreator
    {
        private TcpListener _listener;
        private OnDataLinkCreatedListener _created;
        private OnDataLinkCreationFailedListener _failed;

        /// <summary>Starts accepting; returns the port bound (the one asked for, or a free one for 0).</summary>
        public int Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            var thread = new Thread(AcceptLoop) { IsBackground = true, Name = "InstrumentListener" };
            thread.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                socket.NoDelay = true;
                CreateDataLink(socket);
            }
        }

        public void CreateDataLink(params object[] args)
        {
            try
            {
                var link = new SocketDataLink((Socket)args[0]);
                FoundationManager.GetRouter().AddDataLink(link);
                if (_created != null)
                    _created(link);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Log("[Instrument] could not add a data link: {0}", e.Message);
                if (_failed != null)
                    _failed(e);
            }
        }

        public void StartDataLinkWatcher(params object[] args)
        {
            Listen(Convert.ToInt32(args[0]));
        }

        public void StopDataLinkWatcher()
        {
            if (_listener != null)
                _listener.Stop();
        }

        public void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback)
        {
            _created = callback;
        }

        public void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback)
        {
            _failed = callback;
        }
    }
}
