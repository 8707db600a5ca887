using LANLADOR.Foundation.Common;
using Gemini.Devices;
using Gemini.Models;
using Gemini.Olts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Shared
{
    /// <summary>
    /// Implementing interfaces provide access to Rogue via Bluetooth.
    /// </summary>
    /// <remarks>
    /// Gemini uses rogue via the Bluetooth interface, this is reusable outside of Gemini, but it requires initalization.
    /// 
    /// This one is special as it not only delegates queries to rogue and marshals responses, managing the markshaller 
    /// lifecycle, falls all into compliance as well. 
    /// </remarks>
    public interface IRogueDeviceSupportService
    {
        /// <summary>
        /// Ensure you call Initalize before using this service.
        /// </summary>
        /// <remarks>
        /// Knowing initalize was called isn't simple, so initalizing within the constructor which
        /// is not supported.
        /// 
        /// </remarks>
        void Initalize(IFoundationManager manager);

        /// <summary>
        /// Determines whether [is device connected].
        /// </summary>
        /// <returns><c>true</c> if [is device connected] [the specified state]; otherwise, <c>false</c>.</returns>
        bool IsDeviceConnected { get; }

        /// <summary>
        /// OltsDevice may not be usable until IsOltsDeviceReady is true.
        /// </summary>
        OLTSDevice OltsDevice { get; }
        bool IsOltsDeviceReady { get; }

        /// <summary>
        /// Reports whether the device is connected in remote mode; InitializeRemoteMode and
        /// InitializeMainMode choose the mode.
        /// </summary>
        bool IsConnectedAsRemoteMode { get; }
        bool IsTurboModuleConnected { get; }
        DeviceInformation DeviceInformation { get; }

        /// <summary>
        /// Gets the connected rogue device.
        /// </summary>
        RogueDevice ConnectedRogueDevice { get; }

        /// <summary>
        /// Gets the current active engines being used, that is are any of the two engines
        /// the current device supports being used in remote mode (Left or Right). 
        /// </summary>
        /// <returns>The flag indicating which engines are being used.</returns>
        /// <remarks>
        /// This is a cheap check and will return <see cref="Gemini.Shared.Engine.None"/> if
        /// not connected, otherwise return the current engine being used.
        /// </remarks>
        Engine CurrentActiveEngines { get; }

        /// <summary>
        /// Lists the engines that go with CurrentActiveEngines; it is raised again through
        /// DeviceEngineChanged.
        /// </summary>
        List<OLTSEngine> ActiveOLTSEngines { get; }

        /// <summary>
        /// Call Initalize before any async call.
        /// </summary>
        Task<RogueDevice> GetCurrentRogueAsync();

        /// <summary>
        /// Returns a status value, so a failed connection is reported through that status.
        /// </summary>
        Task<RogueDeviceConnectionStatus> ConnectAsync(RogueDevice desiredDevice);

        /// <summary>
        /// Lists the devices already paired over Bluetooth, which can be passed to ConnectAsync.
        /// </summary>
        Task<List<RogueDevice>> GetPairedRoguesAsync();

        /// <summary>
        /// Skips to main screen, or onboarding screen
        /// </summary>
        /// <param name="enumlated"></param>
        /// <param name="userSelectEngines"></param>
        /// <returns></returns>
        Task StartConnectAsync(bool enumlated, Engine userSelectEngines);

        /// <summary>
        /// Connect to exiting olts device
        /// </summary>
        /// <param name="engine"></param>
        /// <returns></returns>
        Task Connect(Engine engine= Engine.LeftEngine);

        /// <summary>
        /// Initialize remote mode
        /// </summary>
        /// <returns></returns>
        Task InitializeRemoteMode();

        /// <summary>
        /// Initialize main mode.
        /// </summary>
        /// <returns></returns>
        Task InitializeMainMode();

        /// <summary>
        /// Async lookup of the OLTS device; the OltsDevice property returns the cached value.
        /// </summary>
        Task<OLTSDevice> GetOltsDeviceAsync();

        Task<MPODevice> GetMpoDeviceAsync();

        /// <summary>
        /// Selects an Engine from current selections
        /// </summary>
        /// <param name="engine">Left or right</param>
        /// <returns></returns>
        Task SetEngine(Engine engine);

        /// <summary>
        /// Disconnects from the rogue device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// When a TaskCompletionSource is given, it lets the caller await completion of the
        /// message.
        /// </summary>
        void SendCancelAutoMessage(string msg, TaskCompletionSource<bool> tcs = null);

        /// <summary>
        /// The overload without an engine leaves the engine choice to the implementation.
        /// </summary>
        void SendTestEnvironmentMessage(TaskCompletionSource<bool> tcs = null);
        void SendTestEnvironmentMessage(OLTSEngine connectedEngine, TaskCompletionSource<bool> tcs = null);

        /// <summary>
        /// Returns test environment details, which SendTestEnvironmentMessage is used to request.
        /// </summary>
        TestEnvironment GetTestEnvironmentInfo();


        /// <summary>
        /// Raised with the device, the active engines flag and the engine list whenever the engine
        /// selection changes.
        /// </summary>
        event Action<OLTSDevice, Engine, List<OLTSEngine>> DeviceEngineChanged;

        /// <summary>
        /// The bool argument reports whether the MPO device is now connected.
        /// </summary>
        event EventHandler<bool> MPODeviceConnectionChanged;
    }
}
