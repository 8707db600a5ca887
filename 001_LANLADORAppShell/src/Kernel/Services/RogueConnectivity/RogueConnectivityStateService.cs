/*
 * Tracks whether the app is connected to a carrier or a base and whether a module is present, and
 * broadcasts every change as a RogueStatusChangeMessage. Inputs arrive from messenger
 * subscriptions made in the constructor, from interface notifications registered by
 * ListenForModuleInterfaces, and from direct calls to the public Established and Available
 * methods. Each of these updates ConnectionType or ModuleConnectionStatus and then calls
 * SendMessage, which snapshots both along with the stored carrier serial number. The serial number
 * is fetched in the background from the installer's package list once the installer interface
 * appears.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.RoguePlatform.CoreServices;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.ModuleClient;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Messages;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity
{
    public class RogueConnectivityStateService : IRogueConnectivityStateService
    {
        /*
         * Member variables.
         */
        private IMessenger _messenger;
        private IFoundationInterfaceService _interfaces;
        private ILogger _logger;
        private IFoundationManager _foundationManager;

        /// <summary>
        /// Cleared when the carrier disconnects, and filled in either by the background fetch or by
        /// a RogueConnectionChangedMessage.
        /// </summary>
        private string _rogueSerialNumber = string.Empty;
        private string _rogueModuleModel = string.Empty;

        public string RogueSerialNumber
        {
            get
            {
                return _rogueSerialNumber;
            }
        }

        public string RogueModuleModel
        {
            get
            {
                return _rogueModuleModel;
            }
        }

        private string[] _moduleInterfaceNames = null;
        /// <summary>
        /// The setter stores a copy, so later changes to the caller's array do not show here.
        /// </summary>
        private string[] ModuleInterfaceNames
        {
            get
            {
                return _moduleInterfaceNames;
            }
            set
            {
                _moduleInterfaceNames = new string[value.Length];
                value.CopyTo(_moduleInterfaceNames, 0);
            }
        }

        /// <summary>
        /// Each name gets its own callback, and every discovery or loss of that interface flips
        /// ModuleConnectionStatus and sends a message. The callbacks capture the foreach variable,
        /// which is fresh on each iteration, so each log line names its own interface.
        /// </summary>
        public void ListenForModuleInterfaces(string[] moduleInterfaceNames)
        {
            // Add an on interface notification for each module interface. This
            // method will get called every module interface discovered/lost.
            foreach (var moduleInterface in moduleInterfaceNames)
            {
                _foundationManager.AddOnInterfaceNotification(
                    moduleInterface, 
                    (id, address, port, created) =>
                    {
                        if (created)
                        {
                            _logger.Information($"{this.GetType()}.ListenForModuleInterfaces " +
                                $"module FOUND for Foundation interface {moduleInterface}" +
                                $" id={id} address={address} port={port} created={created}");
                            this.ModuleAvailable(true);
                        }
                        else
                        {
                            _logger.Information($"{this.GetType()}.ListenForModuleInterfaces " +
                                $"module REMOVED for Foundation interface {moduleInterface}" +
                                $" id={id} address={address} port={port} created={created}");
                            this.ModuleAvailable(false);
                        }
                    });
            }

            ModuleInterfaceNames = moduleInterfaceNames;
        }

        public RogueConnectivityStateService(IMessenger messenger,
            IFoundationInterfaceService interfaces, ILogger logger,
            IFoundationManager foundationMgr
            )
        {
            _messenger = messenger;
            _interfaces = interfaces;
            _foundationManager = foundationMgr;
            _logger = logger;
            // Subscriptions start at construction, so messages sent after this point reach this
            // instance.
            RegisterForEvents();
        }

        /// <summary>
        /// Drops the three messenger registrations made in RegisterForEvents.
        /// </summary>
        ~RogueConnectivityStateService()
        {
            UnRegisterForEvents();
        }

        public RogueConnectionType ConnectionType { get; set; }
        public RogueConnectivityStatus ModuleConnectionStatus { get; set; }

        /// <summary>
        /// Leaves the stored serial number unchanged.
        /// </summary>
        public void BaseConnectionEstablished(bool connected)
        {
            ConnectionType = connected ? RogueConnectionType.ConnectedToRogueBase : RogueConnectionType.NotConnectedToRogue;
            SendMessage();
        }

        /// <summary>
        /// A disconnect clears the serial number before the message goes out, so that message
        /// carries an empty serial.
        /// </summary>
        public void CarrierConnectionEstablished(bool connected)
        {
            if (connected)
            {
                ConnectionType = RogueConnectionType.ConnectedToRogueCarrier;
            }
            else
            {
                ConnectionType = RogueConnectionType.NotConnectedToRogue;
                _rogueSerialNumber = string.Empty;
            }

            SendMessage();
        }

        public void ModuleAvailable(bool available)
        {
            ModuleConnectionStatus = available ? RogueConnectivityStatus.RogueModulePresent : RogueConnectivityStatus.NoRogueModule;
            SendMessage();
        }

        /// <summary>
        /// Every message carries the current values of all three fields, not just the one that
        /// changed.
        /// </summary>
        private void SendMessage()
        {
            _messenger.Send(new RogueStatusChangeMessage
            {
                ConnectionStatus = ModuleConnectionStatus,
                ConnectionType = ConnectionType,
                CarrierSerialNumber = RogueSerialNumber
            });
        }

        /// <summary>
        /// Subscribe for core service interface messages. When the core service interface is found or
        /// removed we need to send a modified status message to the client.
        /// </summary>
        private void RegisterForEvents()
        {
            _messenger.Register<InterfaceAvailableMessage>(this, (obj) => 
            {
                // Only the installer interface drives the carrier state, and other interface ids
                // are ignored.
                if(obj.InterfaceId == "IInstaller") {
                    CarrierConnectionEstablished(true);

                    // Fire and forget. Getting the serial number is an expensive operation. We should not block the UI
                    // thread waiting for it.
                    Task.Run(() => { return GetCarrierSerialNumber(); });

                }
            });
            _messenger.Register<InterfaceRemovedMessage>(this, (obj) => 
            {
                if (obj.InterfaceId == "IInstaller")
                {
                    CarrierConnectionEstablished(false);
                }
            });

            _messenger.Register<RogueConnectionChangedMessage>(this, (msg) =>
            {
                CarrierConnectionEstablished(msg.Connected);
                _rogueSerialNumber = msg.SerialNumber;
            });
        }

        /// <summary>
        /// The token comes from a source that nothing cancels, so the fetch runs until the
        /// installer answers. After storing the serial number it sends another message, so
        /// listeners see the fetched number.
        /// </summary>
        private async Task<string> GetCarrierSerialNumber()
        {
            var token = new CancellationTokenSource().Token;
            var carrier = await GetCarrierInformation(token);

            _rogueSerialNumber = carrier.SerialNumber;
            _logger.Information($"{this.GetType()}.GetCarrierSerialNumber retrieved {_rogueSerialNumber}");

            SendMessage();

            return carrier.SerialNumber;
        }

        private void UnRegisterForEvents()
        {
            _messenger.Unregister<InterfaceAvailableMessage>(this);
            _messenger.Unregister<InterfaceRemovedMessage>(this);
            _messenger.Unregister<RogueConnectionChangedMessage>(this);
        }

        /// <summary>
        /// Blocks a thread-pool thread on the installer call. If GetPackages fails, Wait throws an
        /// AggregateException and the returned task faults; otherwise ConvertToCarrierInformation
        /// reduces the package list.
        /// </summary>
        public Task<CarrierInformation> GetCarrierInformation(CancellationToken token)
        {
            return Task.Run(() => 
            {
                var installer = _interfaces.GetInstance<IInstaller>();
                // Kick off the package request. This may take some time, do not block the UI thread.
                var packageInfoTask = installer.GetPackages(token);

                packageInfoTask.Wait();
                return CarrierInformationUtility.ConvertToCarrierInformation(packageInfoTask.Result);
            });
        }
    }
}
